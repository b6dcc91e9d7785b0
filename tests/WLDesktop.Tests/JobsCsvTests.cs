using DordaNix.Library;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.DataAccess.Models.Shared;
using DordaNix.Library.Types;
using Xunit;

namespace WLDesktop.Tests;

/// <summary>CreateListingsFromCsv / UpdateListingsFromCsv on a small CSV file, through 002's dispatch.</summary>
public class JobsCsvTests
{
    private const string TrialLimitError = "During trial period, you can only operate on a maximum of 10 listings at a time";

    [Theory]
    [InlineData(3, false, 3)]
    [InlineData(10, true, 10)]
    [InlineData(11, true, 0)]
    [InlineData(11, false, 11)]
    public async Task CreateListingsFromCsvSavesOneListingPerRowAndHoldsTrialCustomersToTen(int rows, bool inTrial, int expectedSaved)
    {
        var host = new JobsHost();
        var csv = "Title\n" + string.Concat(Enumerable.Range(1, rows).Select(i => $"Lamp {i}\n"));
        var message = host.Message(MessageTypeEnum.CreateListingsFromCsv);
        message.FileURL = JobsHost.ServeOnce("lamps@1.csv", csv);
        message.IsCustomerInTrialPeriod = inTrial;

        var stored = await host.RunThroughService(message);

        Assert.Equal(expectedSaved, (await host.Db.GetAllFileRowNumbersForCSVFileNameAsync(host.CustomerId, "lamps.csv", false)).Count);
        if (expectedSaved == 0)
        {
            Assert.Equal($"{ProcessingStatusEnum.CompletedWithErrors}", stored.Status);
            Assert.Contains(TrialLimitError, stored.Errors);
        }
        else
        {
            Assert.Equal($"{ProcessingStatusEnum.CompletedSuccessfully}", stored.Status);
        }
    }

    [Fact]
    public async Task UpdateListingsFromCsvChangesTheListingNamedByItsId()
    {
        var host = new JobsHost();
        var listing = new Listing { Title = "Lamp" };
        Assert.True(await host.Db.SaveListingAsync(host.CustomerId, listing));
        var message = host.Message(MessageTypeEnum.UpdateListingsFromCsv);
        message.FileURL = JobsHost.ServeOnce("update@1.csv", $"ListingId,Title\n{listing.ListingId},Brass lamp\n");

        var stored = await host.RunThroughService(message);

        Assert.Equal($"{ProcessingStatusEnum.CompletedSuccessfully}", stored.Status);
        Assert.Equal("Brass lamp", (await host.Db.GetListingByIdAsync(host.CustomerId, listing.ListingId, false, null, null, null)).Title);
    }

    [Fact]
    public async Task UpdateListingsFromCsvLeavesTheListingBeforeARowWithNoIdAlone()
    {
        var host = new JobsHost();
        var shirt = new Listing { Title = "Shirt" };
        Assert.True(await host.Db.SaveListingAsync(host.CustomerId, shirt));
        var message = host.Message(MessageTypeEnum.UpdateListingsFromCsv);
        message.FileURL = JobsHost.ServeOnce("update@1.csv", $"RowType,ListingId,V:Name1\nM,{shirt.ListingId},Color\nV,,Red\nM,,Color\nV,,Blue\n");

        await host.RunThroughService(message);

        var stored = await host.Db.GetListingByIdAsync(host.CustomerId, shirt.ListingId, false, null, null, null);
        Assert.Equal("Red", Assert.Single(Assert.Single(stored.Variations).NamesAndValues).Value);
    }

    [Fact]
    public async Task UpdateListingsFromCsvKeepsTheCompatibilitiesOfAListingWithNoCompatibilityRows()
    {
        var host = new JobsHost();
        var listing = new Listing { Title = "Brake pad", NumCompatibilities = 1 };
        Assert.True(await host.Db.SaveListingAsync(host.CustomerId, listing));
        Assert.True(await host.Db.SaveListingCompatibilityAsync(host.CustomerId, new ListingCompatibility { ListingId = listing.ListingId, CompatibilityValues = [new NameAndValue { Name = "Make", Value = "Ford" }] }));
        var message = host.Message(MessageTypeEnum.UpdateListingsFromCsv);
        message.FileURL = JobsHost.ServeOnce("update@1.csv", $"ListingId,Title\n{listing.ListingId},Front brake pad\n");

        Assert.Equal($"{ProcessingStatusEnum.CompletedSuccessfully}", (await host.RunThroughService(message)).Status);

        Assert.Equal("Ford", Assert.Single(Assert.Single(await host.Db.GetListingCompatibilitiesByIdAsync(host.CustomerId, listing.ListingId, false)).CompatibilityValues).Value);
        var stored = await host.Db.GetListingByIdAsync(host.CustomerId, listing.ListingId, false, null, null, null);
        Assert.Equal("Front brake pad", stored.Title);
        Assert.Equal(1, stored.NumCompatibilities);
    }

    [Fact]
    public async Task UpdateListingsFromCsvNamesAMappedItemSpecificColumnAfterItsInternalName()
    {
        var host = new JobsHost();
        var lamp = new Listing { Title = "Lamp" };
        Assert.True(await host.Db.SaveListingAsync(host.CustomerId, lamp));
        Assert.True(await host.Db.SaveCSVMap(host.CustomerId, new CSVMap { MapName = "Supplier", MappedColumns = [new CSVMappedColumn { InternalColumnName = "IS:Brand", ExternalColumnName = "Maker" }] }));
        var message = host.Message(MessageTypeEnum.UpdateListingsFromCsv);
        message.MapName = "Supplier";
        message.FileURL = JobsHost.ServeOnce("update@1.csv", $"ListingId,Maker\n{lamp.ListingId},Acme\n");

        Assert.Equal($"{ProcessingStatusEnum.CompletedSuccessfully}", (await host.RunThroughService(message)).Status);

        var specific = Assert.Single((await host.Db.GetListingByIdAsync(host.CustomerId, lamp.ListingId, false, null, null, null)).ItemSpecifics);
        Assert.Equal(("Brand", "Acme"), (specific.Name, specific.Value));
    }

    [Fact]
    public async Task UpdateListingsFromCsvSelectsTheValuesOfEveryVariationOfTheListing()
    {
        var host = new JobsHost();
        var shirt = new Listing { Title = "Shirt" };
        shirt.Variations.Add(new ListingVariation { VariationId = 1, StartPrice = 10, Quantity = 1, NamesAndValues = [new NameAndValue { Name = "Color", Value = "Red" }] });
        shirt.ValuesSelectedForEachVariationName.Add(new NameAndValues { Name = "Color", Values = ["Red"] });
        Assert.True(await host.Db.SaveListingAsync(host.CustomerId, shirt));
        var message = host.Message(MessageTypeEnum.UpdateListingsFromCsv);
        message.FileURL = JobsHost.ServeOnce("update@1.csv", $"RowType,ListingId,V:Name1,V:Price\nM,{shirt.ListingId},Color,\nV,,Blue,12\nV,,Green,14\n");

        Assert.Equal($"{ProcessingStatusEnum.CompletedSuccessfully}", (await host.RunThroughService(message)).Status);

        var stored = await host.Db.GetListingByIdAsync(host.CustomerId, shirt.ListingId, false, null, null, null);
        Assert.Equal(3, stored.Variations.Count);
        Assert.Equal(["Red", "Blue", "Green"], Assert.Single(stored.ValuesSelectedForEachVariationName).Values);
    }

    [Fact]
    public async Task UpdateListingsFromCsvSavesAListingWhoseVariationNamesHaveNoVariationRows()
    {
        var host = new JobsHost();
        var lamp = new Listing { Title = "Lamp" };
        Assert.True(await host.Db.SaveListingAsync(host.CustomerId, lamp));
        var message = host.Message(MessageTypeEnum.UpdateListingsFromCsv);
        message.FileURL = JobsHost.ServeOnce("update@1.csv", $"RowType,ListingId,Title,V:Name1\nM,{lamp.ListingId},Brass lamp,Color\n");

        Assert.Equal($"{ProcessingStatusEnum.CompletedSuccessfully}", (await host.RunThroughService(message)).Status);

        Assert.Equal("Brass lamp", (await host.Db.GetListingByIdAsync(host.CustomerId, lamp.ListingId, false, null, null, null)).Title);
    }

    [Fact]
    public async Task UpdateListingsFromCsvFindsARowWithABlankListingIdBySku()
    {
        var host = new JobsHost();
        var listing = new Listing { Title = "Lamp", Sku = "LAMP-1", ListingStatus = $"{ListingStatusCodeType.Active}" };
        Assert.True(await host.Db.SaveListingAsync(host.CustomerId, listing));
        var message = host.Message(MessageTypeEnum.UpdateListingsFromCsv);
        message.FileURL = JobsHost.ServeOnce("update@1.csv", "ListingId,Sku,Title\n,LAMP-1,Brass lamp\n");

        Assert.Equal($"{ProcessingStatusEnum.CompletedSuccessfully}", (await host.RunThroughService(message)).Status);

        Assert.Equal("Brass lamp", (await host.Db.GetListingByIdAsync(host.CustomerId, listing.ListingId, false, null, null, null)).Title);
    }

    [Fact]
    public async Task UpdateListingsFromCsvReportsARowItRejected()
    {
        var host = new JobsHost();
        var listing = new Listing { Title = "Lamp" };
        Assert.True(await host.Db.SaveListingAsync(host.CustomerId, listing));
        var message = host.Message(MessageTypeEnum.UpdateListingsFromCsv);
        message.FileURL = JobsHost.ServeOnce("update@1.csv", $"ListingId,Title,Picture1\n{listing.ListingId},Brass lamp,picture.jpg\n");

        var completed = await host.RunThroughService(message);

        Assert.Equal($"{ProcessingStatusEnum.CompletedWithErrors}", completed.Status);
        Assert.Equal("Row #: 1, error: Pictures must be http or https URL", Assert.Single(completed.Errors));
        Assert.Equal("Lamp", (await host.Db.GetListingByIdAsync(host.CustomerId, listing.ListingId, false, null, null, null)).Title);
    }

    [Fact]
    public async Task UpdateListingsFromCsvReadsANumericSkuCellOfAnXlsxFile()
    {
        var host = new JobsHost();
        var listing = new Listing { Title = "Lamp", Sku = "40021", ListingStatus = $"{ListingStatusCodeType.Active}" };
        Assert.True(await host.Db.SaveListingAsync(host.CustomerId, listing));
        using var workbook = new ClosedXML.Excel.XLWorkbook();
        var sheet = workbook.AddWorksheet("Listings");
        sheet.Cell(1, 1).Value = "Sku";
        sheet.Cell(1, 2).Value = "Title";
        sheet.Cell(2, 1).Value = 40021;
        sheet.Cell(2, 2).Value = "Brass lamp";
        using var xlsx = new MemoryStream();
        workbook.SaveAs(xlsx);
        var message = host.Message(MessageTypeEnum.UpdateListingsFromCsv);
        message.FileURL = JobsHost.ServeOnce("update@1.xlsx", xlsx.ToArray());

        Assert.Equal($"{ProcessingStatusEnum.CompletedSuccessfully}", (await host.RunThroughService(message)).Status);

        Assert.Equal("Brass lamp", (await host.Db.GetListingByIdAsync(host.CustomerId, listing.ListingId, false, null, null, null)).Title);
    }

    [Fact]
    public async Task UpdateListingsFromCsvTakesTheDomesticAdditionalCostAndSurchargeWithoutAMap()
    {
        var host = new JobsHost();
        var listing = new Listing { Title = "Lamp" };
        Assert.True(await host.Db.SaveListingAsync(host.CustomerId, listing));
        var message = host.Message(MessageTypeEnum.UpdateListingsFromCsv);
        message.FileURL = JobsHost.ServeOnce("update@1.csv", $"ListingId,Domestic Shipping Service1 Cost,Domestic Shipping Service1 Additional Cost,Domestic Shipping Service1 Surcharge\n{listing.ListingId},5,2,1\n");

        Assert.Equal($"{ProcessingStatusEnum.CompletedSuccessfully}", (await host.RunThroughService(message)).Status);

        var shippingCostOverride = Assert.Single((await host.Db.GetListingByIdAsync(host.CustomerId, listing.ListingId, false, null, null, null)).ShippingCostOverride);
        Assert.Equal((5m, 2m, 1m), (shippingCostOverride.ShippingServiceCost, shippingCostOverride.ShippingServiceAdditionalCost, shippingCostOverride.ShippingSurcharge));
    }

    [Fact]
    public async Task UpdateListingsFromCsvTakesTheInternationalAdditionalCostWithoutAMap()
    {
        var host = new JobsHost();
        var listing = new Listing { Title = "Lamp" };
        Assert.True(await host.Db.SaveListingAsync(host.CustomerId, listing));
        var message = host.Message(MessageTypeEnum.UpdateListingsFromCsv);
        message.FileURL = JobsHost.ServeOnce("update@1.csv", $"ListingId,International Shipping Service1 Cost,International Shipping Service1 Additional Cost\n{listing.ListingId},9,4\n");

        Assert.Equal($"{ProcessingStatusEnum.CompletedSuccessfully}", (await host.RunThroughService(message)).Status);

        var shippingCostOverride = Assert.Single((await host.Db.GetListingByIdAsync(host.CustomerId, listing.ListingId, false, null, null, null)).ShippingCostOverride);
        Assert.Equal(("International", 9m, 4m), (shippingCostOverride.ShippingServiceType, shippingCostOverride.ShippingServiceCost, shippingCostOverride.ShippingServiceAdditionalCost));
    }

    [Fact]
    public async Task UpdateListingsFromCsvTakesAShippingCostBesideABlankCell()
    {
        var host = new JobsHost();
        var listing = new Listing { Title = "Lamp" };
        Assert.True(await host.Db.SaveListingAsync(host.CustomerId, listing));
        var message = host.Message(MessageTypeEnum.UpdateListingsFromCsv);
        message.FileURL = JobsHost.ServeOnce("update@1.csv", $"ListingId,Domestic Shipping Service1 Cost,Domestic Shipping Service1 Additional Cost\n{listing.ListingId},6,\n");

        Assert.Equal($"{ProcessingStatusEnum.CompletedSuccessfully}", (await host.RunThroughService(message)).Status);

        var shippingCostOverride = Assert.Single((await host.Db.GetListingByIdAsync(host.CustomerId, listing.ListingId, false, null, null, null)).ShippingCostOverride);
        Assert.Equal((6m, (decimal?)null), (shippingCostOverride.ShippingServiceCost, shippingCostOverride.ShippingServiceAdditionalCost));
    }

    [Fact]
    public async Task UpdateListingsFromCsvTakesANumericShippingCostFromAnXlsxFile()
    {
        var host = new JobsHost();
        var listing = new Listing { Title = "Lamp" };
        Assert.True(await host.Db.SaveListingAsync(host.CustomerId, listing));
        using var workbook = new ClosedXML.Excel.XLWorkbook();
        var sheet = workbook.AddWorksheet("Sheet1");
        sheet.Cell(1, 1).Value = "ListingId";
        sheet.Cell(1, 2).Value = "Domestic Shipping Service1 Cost";
        sheet.Cell(2, 1).Value = listing.ListingId.ToString();
        sheet.Cell(2, 2).Value = 7.5;
        using var xlsx = new MemoryStream();
        workbook.SaveAs(xlsx);
        var message = host.Message(MessageTypeEnum.UpdateListingsFromCsv);
        message.FileURL = JobsHost.ServeOnce("update@1.xlsx", xlsx.ToArray());

        Assert.Equal($"{ProcessingStatusEnum.CompletedSuccessfully}", (await host.RunThroughService(message)).Status);

        Assert.Equal(7.5m, Assert.Single((await host.Db.GetListingByIdAsync(host.CustomerId, listing.ListingId, false, null, null, null)).ShippingCostOverride).ShippingServiceCost);
    }

    [Fact]
    public async Task CreateListingsFromCsvSelectsTheValueOfEachVariationRow()
    {
        var host = new JobsHost();
        var message = host.Message(MessageTypeEnum.CreateListingsFromCsv);
        message.FileURL = JobsHost.ServeOnce("shirts@1.csv", "RowType,Title,V:Name1\nM,Shirt,Color\nV,,Red\nV,,Blue\n");

        Assert.Equal($"{ProcessingStatusEnum.CompletedSuccessfully}", (await host.RunThroughService(message)).Status);

        var (stored, _) = await host.Db.GetAllListings(host.CustomerId, false, DownloadListingStatusEnum.ActiveAndEnded, false, false, false);
        var listing = await host.Db.GetListingByIdAsync(host.CustomerId, (long)Assert.Single(stored)["ListingId"]!, false, null, null, null);
        Assert.Equal(["Red", "Blue"], Assert.Single(listing.ValuesSelectedForEachVariationName).Values);
    }

    [Fact]
    public async Task CreateListingsFromCsvNamesAMappedItemSpecificColumnAfterItsInternalName()
    {
        var host = new JobsHost();
        Assert.True(await host.Db.SaveCSVMap(host.CustomerId, new CSVMap { MapName = "Supplier", MappedColumns = [new CSVMappedColumn { InternalColumnName = "IS:Brand", ExternalColumnName = "Maker" }] }));
        var message = host.Message(MessageTypeEnum.CreateListingsFromCsv);
        message.MapName = "Supplier";
        message.FileURL = JobsHost.ServeOnce("lamps@1.csv", "Title,Maker\nLamp,Acme\n");

        Assert.Equal($"{ProcessingStatusEnum.CompletedSuccessfully}", (await host.RunThroughService(message)).Status);

        var (stored, _) = await host.Db.GetAllListings(host.CustomerId, false, DownloadListingStatusEnum.ActiveAndEnded, false, false, false);
        var listing = await host.Db.GetListingByIdAsync(host.CustomerId, (long)Assert.Single(stored)["ListingId"]!, false, null, null, null);
        var specific = Assert.Single(listing.ItemSpecifics);
        Assert.Equal(("Brand", "Acme"), (specific.Name, specific.Value));
    }

    [Fact]
    public async Task CreateListingsFromCsvSavesARowWithABlankShippingCost()
    {
        var host = new JobsHost();
        var message = host.Message(MessageTypeEnum.CreateListingsFromCsv);
        message.FileURL = JobsHost.ServeOnce("lamps@1.csv", "Title,Domestic Shipping Service1 Cost\nLamp,\n");

        Assert.Equal($"{ProcessingStatusEnum.CompletedSuccessfully}", (await host.RunThroughService(message)).Status);
        Assert.Single(await host.Db.GetAllFileRowNumbersForCSVFileNameAsync(host.CustomerId, "lamps.csv", false));
    }
}
