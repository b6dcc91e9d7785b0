/*
 * Shows every marketplace site the API reports as a switch, lets a permitted user choose which
 * ones are in use, and saves that choice through ApiHelper. OnInitializedAsync checks the user's
 * rights, fetches the site list, caches the response in Storage, and fills Sites and nbrInUse.
 * ShowMaxNbrOfSitesAllowed turns nbrInUse and the user's limit into a status line. BuildRenderTree
 * reads this shared state: it shows Loading until isInitialized is set, then the switches, two
 * Save controls and the status text. Saving sends the selected names, refreshes the cache, and
 * recomputes the count and message from the server's reply.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using DordaNix.Library;
using DordaNix.Library.Api.Requests;
using DordaNix.Library.Api.Responses;
using SharedUserInterface.Helpers;
using SharedUserInterface.Shared;

namespace SharedUserInterface.Pages
{
    [Route("/eBaySites")]
    public class EBaySites : BasePage
    {
        /// <summary>
        /// One entry per key of the API's currency map, in the order the keys are enumerated. It
        /// stays null when the user lacks rights or the fetch fails, and BuildRenderTree relies on
        /// that to skip the grid.
        /// </summary>
        private List<Site> Sites;

        /// <summary>
        /// The user's site limit, copied from LoggedInUser. int.MaxValue stands for no limit, and
        /// the rendering compares nbrInUse against this value to decide whether to show the upgrade
        /// link.
        /// </summary>
        private int maxNbrOfSitesAllowed;

        /// <summary>
        /// Number of sites the server reports as in use, taken from the response's Sites list
        /// rather than from the switches. Toggling a switch does not change it until a save
        /// succeeds.
        /// </summary>
        private int nbrInUse;

        /// <summary>
        /// Status line shown under the switches, e.g. "You have added 3 sites. Your subscription
        /// allows a maximum of 5 sites."
        /// </summary>
        private string maxNbrOfSitesAllowedStr;

        /// <summary>
        /// Set before any fetch. When false, BuildRenderTree renders nothing at all.
        /// </summary>
        private bool isPermitted;

        /// <summary>
        /// Set in the finally block of OnInitializedAsync, so the Loading placeholder is replaced
        /// even after an early return or an exception.
        /// </summary>
        private bool isInitialized;

        public EBaySites() : base(true)
        {
        }

        /// <summary>
        /// Runs the base initialization first, then checks rights, then fetches. Every early return
        /// still passes through the finally block.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync().ConfigureAwait(false);
            try
            {
                // Either flag on LoggedInUser grants access. With both false the method stops here
                // before any API call, leaving Sites null.
                isPermitted = LoggedInUser.IsAdminstrator || LoggedInUser.CanManageeBaySites;
                if (!isPermitted)
                {
                    DisplayError("You are not authorized to view this page");
                    return;
                }
                // Fetches only while no list is held yet.
                if (Sites == null)
                {
                    var apiResponse = await ApiHelper.GetListOfSites().ConfigureAwait(false);
                    // On a failed response the error is displayed and Sites stays null, so once
                    // isInitialized is set the page renders an empty container.
                    if (!ProcessResponse(apiResponse))
                    {
                        DisplayError(apiResponse.GetErrorMessages());
                        return;
                    }
                    var response = JTokenToDotNetObject.Convert<eBaySiteResponse>(apiResponse);
                    //  also cache the site-symbols-currencies
                    await Storage.SetItemAsync($"{CachedDataItemKey.AvailableSites}", Newtonsoft.Json.JsonConvert.SerializeObject(response)).ConfigureAwait(false);
                    // The count comes from the server's selection, not from the number of
                    // available sites.
                    nbrInUse = response.Sites.Count;
                    Sites = new List<Site>();
                    // Every key of AvailableCurrenciesBySite becomes a switch, turned on only when
                    // that name is also in response.Sites. For example, keys US, UK and DE with
                    // Sites [UK] give three switches with only UK on, and nbrInUse 1.
                    foreach (var siteName in response.AvailableCurrenciesBySite.Keys)
                    {
                        var availableSite = new Site { Name = siteName, IsSelected = response.Sites.Contains(siteName) };
                        Sites.Add(availableSite);
                    }
                }
                // Composes maxNbrOfSitesAllowedStr and sets maxNbrOfSitesAllowed. The steps that
                // follow produce the same text from the same inputs.
                ShowMaxNbrOfSitesAllowed();
                if (nbrInUse == 0)
                {
                    maxNbrOfSitesAllowedStr = "You haven't added any site. ";
                }
                else if (nbrInUse == 1)
                {
                    maxNbrOfSitesAllowedStr = "You have added 1 site. ";
                }
                else
                {
                    maxNbrOfSitesAllowedStr = $"You have added {nbrInUse} sites. ";
                }
                maxNbrOfSitesAllowed = LoggedInUser.MaxNbrOfSitesAllowed;
                if (maxNbrOfSitesAllowed == int.MaxValue)
                {
                    maxNbrOfSitesAllowedStr += $"Your subscription allows Unlimited number of sites.";
                    return;
                }
                if (maxNbrOfSitesAllowed > 1)
                {
                    maxNbrOfSitesAllowedStr += $"Your subscription allows a maximum of {maxNbrOfSitesAllowed} sites.";
                    return;
                }
                maxNbrOfSitesAllowedStr += $"Your subscription allows a maximum of {maxNbrOfSitesAllowed} site.";
            }
            finally
            {
                isInitialized = true;
            }
        }

        /// <summary>
        /// Builds the status text in two parts. The count sentence is chosen by nbrInUse (0, 1 or
        /// more), and the limit sentence by the user's limit. int.MaxValue gives the unlimited
        /// wording, a limit above 1 uses the plural, and any other value, including 0, uses the
        /// singular. For example, a limit of 1 with 2 in use gives "You have added 2 sites. Your
        /// subscription allows a maximum of 1 site."
        /// </summary>
        private void ShowMaxNbrOfSitesAllowed()
        {
            if (nbrInUse == 0)
            {
                maxNbrOfSitesAllowedStr = "You haven't added any site. ";
            }
            else if (nbrInUse == 1)
            {
                maxNbrOfSitesAllowedStr = "You have added 1 site. ";
            }
            else
            {
                maxNbrOfSitesAllowedStr = $"You have added {nbrInUse} sites. ";
            }
            // Re-read on every call, so a save also picks up the current limit on LoggedInUser.
            maxNbrOfSitesAllowed = LoggedInUser.MaxNbrOfSitesAllowed;
            if (maxNbrOfSitesAllowed == int.MaxValue)
            {
                maxNbrOfSitesAllowedStr += $"Your subscription allows Unlimited number of sites.";
                return;
            }
            if (maxNbrOfSitesAllowed > 1)
            {
                maxNbrOfSitesAllowedStr += $"Your subscription allows a maximum of {maxNbrOfSitesAllowed} sites.";
                return;
            }
            maxNbrOfSitesAllowedStr += $"Your subscription allows a maximum of {maxNbrOfSitesAllowed} site.";
        }

        /// <summary>
        /// Sends the names of every switched-on site, in list order, as the complete selection; an
        /// empty list is sent when nothing is on. On failure only an error is shown and the
        /// switches keep their unsaved state. On success the cached response, nbrInUse and the
        /// status line all follow the server's reply, but Sites itself is not rebuilt.
        /// </summary>
        private async Task SaveSitesAsync()
        {          
            var request = new eBaySiteRequest { Sites = new() };
            foreach (var availableSite in Sites)
            {
                if (availableSite.IsSelected)
                {
                    request.Sites.Add(availableSite.Name);
                }
            }
            var apiResponse = await ApiHelper.UpdateeBaySites(request).ConfigureAwait(false);
            if (!ProcessResponse(apiResponse))
            {
                DisplayError(apiResponse.GetErrorMessages());
            }
            else
            {
                DisplaySuccess("Saved successfully");
                var response = JTokenToDotNetObject.Convert<eBaySiteResponse>(apiResponse);
                // The stored sites replace the cached list that SelectSite reads.
                await Storage.SetItemAsync($"{CachedDataItemKey.AvailableSites}", Newtonsoft.Json.JsonConvert.SerializeObject(response)).ConfigureAwait(false);
                // Counted from what the server stored, so it matches the response just written to
                // Storage.
                nbrInUse = response.Sites.Count;
                ShowMaxNbrOfSitesAllowed();
            }
        }

        /// <summary>
        /// Renders nothing when access was denied; otherwise it renders a container whose content
        /// depends on isInitialized and Sites. The integer sequence numbers identify each position
        /// for Blazor's diffing and must stay fixed for each call site.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            if (!isPermitted)
            {
                return;
            }
            __builder.OpenComponent<MudContainer>(0);
            __builder.AddComponentParameter(1, "class", "px-0 px-lg-3 px-md-3 mx-auto bg-f py-6 my-4 px-2 mud-elevation-1");
            __builder.AddAttribute(2, "ChildContent", (RenderFragment)((__builder2) =>
            {
                // Until OnInitializedAsync finishes, only the Loading component is shown.
                if (!isInitialized)
                {
                    __builder2.OpenComponent<Loading>(3);
                    __builder2.CloseComponent();
                    return;
                }
                // When loading failed there is no list to show.
                if (Sites == null)
                {
                    return;
                }
                // The grid holds, in order, a heading cell, the top Save icon, one cell per site,
                // the bottom Save button, the status text and, when the limit is reached, the
                // upgrade link.
                __builder2.OpenComponent<MudGrid>(4);
                __builder2.AddComponentParameter(5, "Spacing", 1);
                __builder2.AddAttribute(6, "ChildContent", (RenderFragment)((__builder3) =>
                {
                    __builder3.OpenComponent<MudItem>(7);
                    __builder3.AddComponentParameter(8, "xs", 11);
                    __builder3.AddAttribute(9, "ChildContent", (RenderFragment)((__builder4) =>
                    {
                        __builder4.OpenComponent<MudText>(10);
                        __builder4.AddComponentParameter(11, "Typo", Typo.h5);
                        __builder4.AddComponentParameter(12, "Style", "text-align:center");
                        __builder4.AddComponentParameter(13, "GutterBottom", false);
                        __builder4.AddComponentParameter(14, "Color", Color.Secondary);
                        __builder4.CloseComponent();
                    }
                    ));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(15, "\r\n            ");
                    __builder3.OpenComponent<MudItem>(16);
                    __builder3.AddComponentParameter(17, "xs", 1);
                    __builder3.AddAttribute(18, "ChildContent", (RenderFragment)((__builder4) =>
                    {
                        __builder4.OpenComponent<MudIconButton>(19);
                        __builder4.AddComponentParameter(20, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M17 3H5c-1.11 0-2 .9-2 2v14c0 1.1.89 2 2 2h14c1.1 0 2-.9 2-2V7l-4-4zm-5 16c-1.66 0-3-1.34-3-3s1.34-3 3-3 3 1.34 3 3-1.34 3-3 3zm3-10H5V5h10v4z\"/>");
                        __builder4.AddComponentParameter(21, "Color", Color.Primary);
                        __builder4.AddComponentParameter(22, "Title", "Save");
                        // Created with this component as receiver, so the component re-renders
                        // after HandleSave completes and shows the new status text.
                        __builder4.AddComponentParameter(23, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleSave));
                        __builder4.CloseComponent();
                    }
                    ));
                    __builder3.CloseComponent();
                    // Sites is not null here, because the grid is skipped when loading failed.
                    foreach (var availableSite in Sites)
                    {
                        __builder3.OpenComponent<MudItem>(24);
                        __builder3.AddComponentParameter(25, "xs", 12);
                        __builder3.AddComponentParameter(26, "md", 6);
                        __builder3.AddComponentParameter(27, "lg", 4);
                        __builder3.AddAttribute(28, "ChildContent", (RenderFragment)((__builder4) =>
                        {
                            __builder4.OpenComponent<MudSwitch<bool>>(29);
                            __builder4.AddComponentParameter(30, "Color", Color.Primary);
                            __builder4.AddComponentParameter(31, "Label", availableSite.Name);
                            __builder4.AddComponentParameter(32, "Value", availableSite.IsSelected);
                            // Each iteration captures its own Site, so a switch flips only that
                            // entry's IsSelected. Nothing reaches the server until Save is
                            // pressed.
                            __builder4.AddComponentParameter(33, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => availableSite.IsSelected = value));
                            __builder4.CloseComponent();
                        }
                        ));
                        __builder3.CloseComponent();
                    }
                    // Second Save control with the same handler as the icon button, placed after
                    // the site list and aligned to the right.
                    __builder3.OpenComponent<MudItem>(34);
                    __builder3.AddComponentParameter(35, "xs", 12);
                    __builder3.AddComponentParameter(36, "Style", "display:flex;flex-direction:column;align-items:flex-end;");
                    __builder3.AddAttribute(37, "ChildContent", (RenderFragment)((__builder4) =>
                    {
                        __builder4.OpenComponent<MudButton>(38);
                        __builder4.AddComponentParameter(39, "Variant", Variant.Filled);
                        __builder4.AddComponentParameter(40, "Color", Color.Primary);
                        __builder4.AddComponentParameter(41, "StartIcon", "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M17 3H5c-1.11 0-2 .9-2 2v14c0 1.1.89 2 2 2h14c1.1 0 2-.9 2-2V7l-4-4zm2 16H5V5h11.17L19 7.83V19zm-7-7c-1.66 0-3 1.34-3 3s1.34 3 3 3 3-1.34 3-3-1.34-3-3-3zM6 6h9v4H6z\"/>");
                        __builder4.AddComponentParameter(42, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleSave));
                        __builder4.AddAttribute(43, "ChildContent", (RenderFragment)((__builder5) =>
                        {
                            __builder5.AddContent(44, "Save");
                        }
                        ));
                        __builder4.CloseComponent();
                    }
                    ));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(45, "\r\n            ");
                    __builder3.OpenComponent<MudItem>(46);
                    __builder3.AddComponentParameter(47, "xs", 12);
                    __builder3.AddAttribute(48, "ChildContent", (RenderFragment)((__builder4) =>
                    {
                        __builder4.OpenComponent<MudText>(49);
                        __builder4.AddComponentParameter(50, "Style", "text-align:center");
                        __builder4.AddComponentParameter(51, "Typo", Typo.h6);
                        __builder4.AddAttribute(52, "ChildContent", (RenderFragment)((__builder5) =>
                        {
                            __builder5.AddContent(53, maxNbrOfSitesAllowedStr);
                        }
                        ));
                        __builder4.CloseComponent();
                    }
                    ));
                    __builder3.CloseComponent();
                    // Shown once the count meets or passes the limit. For example, 3 in use with a
                    // limit of 3 shows the link, and a limit of 0 shows it even with no sites in
                    // use.
                    if (nbrInUse >= maxNbrOfSitesAllowed)
                    {
                        __builder3.OpenComponent<MudItem>(54);
                        __builder3.AddComponentParameter(55, "xs", 12);
                        __builder3.AddAttribute(56, "ChildContent", (RenderFragment)((__builder4) =>
                        {
                            __builder4.OpenComponent<MudLink>(57);
                            __builder4.AddComponentParameter(58, "Typo", Typo.h6);
                            __builder4.AddComponentParameter(59, "Href", "/Subscriptions");
                            __builder4.AddAttribute(60, "ChildContent", (RenderFragment)((__builder5) =>
                            {
                                __builder5.AddMarkupContent(61, "Upgrade subscription\r\n                    ");
                            }
                            ));
                            __builder4.CloseComponent();
                        }
                        ));
                        __builder3.CloseComponent();
                    }
                }
                ));
                __builder2.CloseComponent();
            }
            ));
            __builder.CloseComponent();
        }

        /// <summary>
        /// Bound as the OnClick of both Save controls. It awaits the save, so the event callback's
        /// re-render happens after the new state is set.
        /// </summary>
        async Task HandleSave()
        {
            await SaveSitesAsync();
        }
    }

    /// <summary>
    /// One switch row. Name is both the label shown and the value sent on save; IsSelected holds
    /// the two-way switch state.
    /// </summary>
    public class Site
    {
        public string Name { get; set; }

        public bool IsSelected { get; set; }
    }
}
