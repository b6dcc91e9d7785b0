// Global using directives

global using Microsoft.AspNetCore.Components;
global using Microsoft.AspNetCore.Components.Forms;
global using Microsoft.AspNetCore.Components.Routing;
global using Microsoft.AspNetCore.Components.Web;
global using Microsoft.AspNetCore.Components.Web.Virtualization;
global using Microsoft.JSInterop;

global using MudBlazor;

global using System.Net;
global using System.Timers;

global using DordaNix.Library.DataAccess.Models;
global using DordaNix.Library.Types;

