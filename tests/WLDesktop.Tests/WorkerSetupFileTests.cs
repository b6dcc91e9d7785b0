using System.Reflection;
using WLDesktopBackgroundServices;
using Xunit;

namespace WLDesktop.Tests;

public class WorkerSetupFileTests
{
    [Fact]
    public async Task SetupFileIsReadAsKeyValueLinesSplitAtTheFirstEquals()
    {
        var path = Path.GetTempFileName();
        await File.WriteAllLinesAsync(path, new[]
        {
            "MongoConnectionString=mongodb://host/?w=majority",
            "mongodatabasename=WLData",
            "Colour=blue",
            "CustomerId 999",
            "CustomerId=1234",
        });

        var read = typeof(Program).GetMethod("ReadSetupFileAsync", BindingFlags.NonPublic | BindingFlags.Static)!;
        await (Task)read.Invoke(null, new object[] { path })!;

        string? Static(string name) => (string?)typeof(Program).GetField(name, BindingFlags.NonPublic | BindingFlags.Static)!.GetValue(null);
        Assert.Equal("mongodb://host/?w=majority", Static("MongoDbConnectionString"));
        Assert.Equal("WLData", Static("MongoDbName"));
        Assert.Equal("1234", Static("CustomerId"));
        Assert.Null(Static("EmployeeCustomerId"));
        File.Delete(path);
    }
}
