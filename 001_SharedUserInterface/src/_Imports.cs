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
global using DordaNix.Library.EventConfiguration;
global using DordaNix.Library.Requests;
global using DordaNix.Library.Types;

global using static DordaNix.Library.Cmn.CommonEnums;

namespace SharedUserInterface;

/// <summary>
/// Empty component that exists only so this file compiles alongside the global usings above. It has
/// no behaviour of its own.
/// </summary>
public class _Imports : ComponentBase { }
