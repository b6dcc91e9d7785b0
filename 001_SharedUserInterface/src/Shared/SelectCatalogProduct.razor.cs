/*
 * Dialog body that lets the user pick one product from the supplied list in a MudBlazor table and
 * hands it back to whoever opened the dialog. Cancel closes it with no result.
 */
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using System.Collections.Generic;
using System.Threading.Tasks;
using DordaNix.Library.Api.Requests;
using SharedUserInterface.Models;
using SharedUserInterface.Helpers;
using SharedUserInterface.Messages;
using DordaNix.Library.Api.Responses;

namespace SharedUserInterface.Shared
{
    public partial class SelectCatalogProduct : BasePage
    {
        [Parameter] public List<Product> Products { get; set; }

        public SelectCatalogProduct() : base(false) { }

        private MudTable<Product> table;

        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync().ConfigureAwait(false);
        }

        [CascadingParameter] private MudDialogInstance MudDialog { get; set; }

        private void OnCancel() => MudDialog.Cancel();

        /// <summary>
        /// With no row selected, confirming shows an error and keeps the dialog open. Otherwise the
        /// selected Product becomes the dialog's Ok result.
        /// </summary>
        private void OnSelect()
        {
            if (table.SelectedItem == null)
            {
                DisplayError("Please select a product");
                return;
            }

            MudDialog.Close(DialogResult.Ok(table.SelectedItem));
        }
    }
}
