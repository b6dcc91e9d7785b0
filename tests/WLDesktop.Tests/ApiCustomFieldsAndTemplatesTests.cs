using DordaNix.Library.Api.Requests;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.Exceptions;
using DordaNix.Library.Types;
using Xunit;

namespace WLDesktop.Tests;

public class ApiCustomFieldsAndTemplatesTests
{
    private const string CustomerId = "1234";

    [Fact]
    public async Task CustomFieldIsCreatedListedUpdatedAndDeleted()
    {
        var api = ApiServicesHost.Create(out _);
        await api.CreateCustomFieldAsync(CustomerId, CustomFieldTypeEnum.Products, "Colour", new CustomFieldRequest { CFDisplayName = "Colour", DefaultValue = "Red" });
        await Assert.ThrowsAsync<InvalidInputDataException>(() => api.CreateCustomFieldAsync(CustomerId, CustomFieldTypeEnum.Products, "Colour", new CustomFieldRequest()));

        Assert.Equal("Red", Assert.Single(await api.GetAllCustomFieldsAsync(CustomerId)).DefaultValue);
        await api.UpdateCustomFieldAsync(CustomerId, CustomFieldTypeEnum.Products, "Colour", new CustomFieldRequest { CFDisplayName = "Shade", DefaultValue = "Blue" });
        var updated = await api.GetCustomFieldByTypeAndNameAsync(CustomerId, CustomFieldTypeEnum.Products, "Colour");
        Assert.Equal(("Shade", "Blue"), (updated.CFDisplayName, updated.DefaultValue));

        await api.DeleteCustomFieldAsync(CustomerId, CustomFieldTypeEnum.Products, "Colour");
        Assert.Empty(await api.GetAllCustomFieldsAsync(CustomerId));
    }

    [Fact]
    public async Task CustomFieldGroupIsCreatedListedUpdatedAndDeleted()
    {
        var api = ApiServicesHost.Create(out _);
        await api.CreateCustomFieldGroupAsync(CustomerId, new CustomFieldGroupRequest { CFGroupName = "Books", CustomFields = [new CustomFieldData { CFName = "Author" }] });
        Assert.Equal("Books", Assert.Single(await api.GetAllCustomFieldGroupsAsync(CustomerId)).CFGroupName);

        await api.UpdateCustomFieldGroupAsync(CustomerId, new CustomFieldGroupRequest { CFGroupName = "Books", CustomFields = [new CustomFieldData { CFName = "Author" }, new CustomFieldData { CFName = "Isbn" }] });
        Assert.Equal(2, (await api.GetCustomFieldGroupByGroupNameAsync(CustomerId, "Books")).CustomFields.Count);

        await api.DeleteCustomFieldGroupAsync(CustomerId, "Books");
        Assert.Empty(await api.GetAllCustomFieldGroupsAsync(CustomerId));
    }

    [Fact]
    public async Task DescriptionTemplateAndTagInUseAreRefusedDeletion()
    {
        var api = ApiServicesHost.Create(out var db);
        await api.CreateDescriptionTemplateTagAsync(CustomerId, "", new DescriptionTemplateTagRequest { TagName = "Footer", HTMLContent = "<p>Thanks</p>" });
        var template = await api.CreateDescriptionTemplateAsync(CustomerId, "", new DescriptionTemplateRequest { Title = "Main", HTMLContent = "<div>[[Footer]]</div>" });
        await Assert.ThrowsAsync<InvalidInputDataException>(() => api.CreateDescriptionTemplateAsync(CustomerId, "", new DescriptionTemplateRequest { Title = "Main", HTMLContent = "<b/>" }));
        await db.SaveListingAsync(CustomerId, new Listing { AdTemplateId = template.TemplateId, ListingStatus = "Active" });

        await Assert.ThrowsAsync<InvalidInputDataException>(() => api.DeleteDescriptionTemplateTagAsync(CustomerId, "", "Footer"));
        await Assert.ThrowsAsync<InvalidInputDataException>(() => api.DeleteDescriptionTemplateAsync(CustomerId, "", template.TemplateId));
        Assert.Equal("Main", Assert.Single(await api.GetDescriptionTemplatesAsync(CustomerId)).Title);
        Assert.Equal("Footer", Assert.Single(await api.GetUserDescriptionTemplateTagsAsync(CustomerId)).TagName);
    }

    [Fact]
    public async Task InvoicesFallBackToTheSystemTemplateWhoseTagsCountAsInUse()
    {
        ApiServicesHost.Create(out var db);
        await db.InsertAllSystemInvoiceTemplates();
        await db.InsertAllSystemInvoiceTemplates();  // the next sign-in

        Assert.Single(await db.GetAllAsync<InvoiceTemplate>(MongoCollectionNames.SystemInvoiceTemplate, "0"));
        Assert.True((await db.GetDefaultInvoiceTemplateAsync(CustomerId)).IsSystem);
        Assert.True(await db.IsInvoiceTemplateTagInUseByAnyInvoiceTemplate(CustomerId, "OrderTotal"));
        Assert.False(await db.IsInvoiceTemplateTagInUseByAnyInvoiceTemplate(CustomerId, "Footer"));
    }

    [Theory]
    [InlineData(false, false, true)]  // staff account without the permission
    [InlineData(true, false, false)]  // staff account with it
    [InlineData(false, true, false)]  // staff administrator
    public async Task StaffAccountNeedsManageDescriptionTemplatesPermission(bool canManage, bool isAdministrator, bool refused)
    {
        var api = ApiServicesHost.Create(out _);
        api.Customer = new Customer { CustomerId = "5678", ParentCustomerId = CustomerId, CanManageDescriptionTemplates = canManage, IsAdminstrator = isAdministrator };
        var create = () => api.CreateDescriptionTemplateTagAsync(CustomerId, "5678", new DescriptionTemplateTagRequest { TagName = "Footer", HTMLContent = "<p/>" });

        if (refused) await Assert.ThrowsAsync<InsufficientPermissionException>(create);
        else Assert.Equal("Footer", (await create()).TagName);
    }
}
