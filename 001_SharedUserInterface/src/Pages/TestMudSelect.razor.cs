/*
 * Fills a 20-by-10 grid of "row,column" text labels when the component is constructed, then sets a
 * flag once Blazor initializes it.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace SharedUserInterface.Pages
{
    public partial class TestMudSelect : ComponentBase
    {
        private const int max_i = 20;
        private string[,] AvailableOptions;
        private bool isInitialized = false;

        public TestMudSelect()
        {
            AvailableOptions = new string[max_i, 10];
            for (var i = 0; i < max_i; i++)
            {
                for (var j = 0; j < 10; j++)
                {
                    // For example, AvailableOptions[3, 7] holds "3,7".
                    AvailableOptions[i, j] = $"{i},{j}";
                }
            }
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();
            // Becomes true only after the base initialization has run.
            isInitialized = true;
        }

    }
}
