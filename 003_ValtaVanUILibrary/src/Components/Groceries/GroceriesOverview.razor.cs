/*
 * Hand-written Blazor render tree for the grocery list overview. It shows a header with an add
 * button, then either a loader or a name-sorted virtualized list, plus a delete confirmation
 * modal. Lists load once in OnInitializedAsync and are then kept in a local list. That list is
 * reloaded when an edit page closes and trimmed after a delete. Adding creates a dated list
 * through IValtaVanService and immediately pushes the edit page for it onto the page stack.
 */
using ValtaVan.UILibrary.Components.MainLayout;
using ValtaVan.UILibrary.Components.UI;
using ValtaVan.UILibrary.Services.Interfaces;
using ValtaVan.Models.GroceryList;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Web.Virtualization;

namespace ValtaVan.UILibrary.Components.Groceries
{
    [Authorize]
    public class GroceriesOverview : ComponentBase
    {
        /// <summary>
        /// The same attribute literal is embedded inside the raw markup strings below. Isolated CSS
        /// applies only to elements that carry it, so all copies must stay identical.
        /// </summary>
        private const string ScopeId = "b-l6wpqjivyp";

        [CascadingParameter]
        public MainLayoutWeb WebLayout { get; set; }

        [Inject]
        private IValtaVanService _valtavanService { get; set; }

        [Inject]
        private IPageStackService _pageStackService { get; set; }

        private bool _showLoader = true;
        private bool _loadingAdd = false;
        /// <summary>
        /// Null until OnInitializedAsync finishes. The render path reads it only once _showLoader
        /// is false.
        /// </summary>
        private List<GroceryListOverviewItem> groceryLists;
        /// <summary>
        /// Set by the reference capture at the end of BuildRenderTree. The trash buttons
        /// dereference it on click, which happens after the first render.
        /// </summary>
        private DeleteModal _confirmDeleteModal;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "header");
            builder.AddAttribute(2, ScopeId);
            builder.AddMarkupContent(3, "<div style=\"font-size: var(--lg-text); font-weight: 500;\" b-l6wpqjivyp>Groceries</div>");
            // While a create is in flight, the plus button is replaced by a spinner button with no
            // handler, so repeated clicks cannot start a second create.
            if (!_loadingAdd)
            {
                builder.OpenElement(4, "button");
                builder.AddAttribute(5, "class", "header__plus");
                builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClickAdd));
                builder.AddAttribute(7, ScopeId);
                builder.AddMarkupContent(8, "<span class=\"fas fa-plus\" b-l6wpqjivyp></span>");
                builder.CloseElement();
            }
            else
            {
                builder.AddMarkupContent(9, "<button class=\"header__plus-loading\" b-l6wpqjivyp><div class=\"spinner-border\" role=\"status\" b-l6wpqjivyp></div></button>");
            }
            builder.CloseElement();

            if (_showLoader)
            {
                builder.OpenElement(10, "div");
                builder.AddAttribute(11, "style", "width:100%; margin-top: 4rem;");
                builder.AddAttribute(12, ScopeId);
                builder.OpenComponent<Loading>(13);
                builder.CloseComponent();
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(14, "div");
                builder.AddAttribute(15, "class", "full-overview");
                builder.AddAttribute(16, ScopeId);
                builder.OpenElement(17, "div");
                builder.AddAttribute(18, "style", "z-index:0;");
                builder.AddAttribute(19, ScopeId);
                if (groceryLists.Count == 0)
                {
                    builder.AddMarkupContent(20, "<div style=\"padding: 10px 15px; font-weight:bold;\" b-l6wpqjivyp>No grocery lists have been created...</div>");
                }
                else
                {
                    // Virtualize calls this template only for rows in view. Each row is keyed by
                    // list Id, so Blazor matches row DOM by identity after removals or reordering.
                    RenderFragment<GroceryListOverviewItem> rowTemplate = overviewItem => rowBuilder =>
                    {
                        rowBuilder.OpenElement(24, "div");
                        rowBuilder.AddAttribute(25, "class", "macro-row");
                        rowBuilder.AddAttribute(26, ScopeId);
                        rowBuilder.SetKey(overviewItem.Id);
                        rowBuilder.OpenElement(27, "div");
                        rowBuilder.AddAttribute(28, "class", "macro-row__title");
                        // The lambda captures this row's overviewItem, so each title opens its own
                        // list.
                        rowBuilder.AddAttribute(29, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RedirectToGroceries(overviewItem.Id)));
                        rowBuilder.AddAttribute(30, ScopeId);
                        rowBuilder.AddContent(31, overviewItem.Name);
                        rowBuilder.CloseElement();
                        rowBuilder.AddMarkupContent(32, "\r\n                        ");
                        rowBuilder.OpenElement(33, "button");
                        rowBuilder.AddAttribute(34, "class", "icon-button");
                        rowBuilder.AddAttribute(35, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _confirmDeleteModal.OpenAsync(overviewItem.Id)));
                        rowBuilder.AddAttribute(36, ScopeId);
                        rowBuilder.AddMarkupContent(37, "<span class=\"fas fa-trash fa-lg\" b-l6wpqjivyp></span>");
                        rowBuilder.CloseElement();
                        rowBuilder.CloseElement();
                    };

                    builder.OpenComponent<Virtualize<GroceryListOverviewItem>>(21);
                    // A fresh name-sorted copy is built on every render, so display order ignores
                    // the order in groceryLists.
                    builder.AddAttribute(22, "Items", groceryLists.OrderBy(i => i.Name).ToList());
                    builder.AddAttribute(23, "ChildContent", rowTemplate);
                    builder.CloseComponent();
                }
                builder.CloseElement();
                builder.CloseElement();
            }

            // Rendered outside the loader branch so the reference is captured even while loading.
            // Its string callback hands DeleteGroceryListAsync the id to remove.
            builder.OpenComponent<DeleteModal>(38);
            builder.AddAttribute(39, "OnClickDelete", EventCallback.Factory.Create<string>(this, DeleteGroceryListAsync));
            builder.AddComponentReferenceCapture(40, value => _confirmDeleteModal = (DeleteModal)value);
            builder.CloseComponent();
        }

        protected override async Task OnInitializedAsync()
        {
            // Requires a MainLayoutWeb cascaded from above; otherwise WebLayout is null and this
            // line throws.
            WebLayout.ShowNav = true;
            var overviews = await _valtavanService.GetOverviewGroceryLists();
            groceryLists = overviews.ToList();
            _showLoader = false;
        }


        private async Task OnClickAdd()
        {
            _loadingAdd = true;
            // Forces a render so the spinner shows before the service call is awaited.
            StateHasChanged();

            // Month/day only, with no year or sequence: a list created on March 7 is named
            // "Groceries 3/7", and two lists made that day share the name.
            var newList = new GroceryList
            {
                Name = $"Groceries {DateTime.Now.Month}/{DateTime.Now.Day}"
            };
            await _valtavanService.CreateGroceryList(newList);
            _loadingAdd = false;
            // Reads newList.Id after the await, so CreateGroceryList must fill in the Id on the
            // object passed to it.
            RedirectToGroceries(newList.Id);
        }

        private void RedirectToGroceries(string id)
        {
            // OnClose goes to the edit page as its close callback, which is how this overview
            // learns it should refresh.
            var param = EditGroceryList.GetParameters(id, EventCallback.Factory.Create(this, OnClose));
            _pageStackService.PushPage<EditGroceryList>(param);
        }

        private async Task OnClose()
        {
            // Restores the nav and reloads every overview from the service instead of patching the
            // local list.
            WebLayout.ShowNav = true;
            var overviews = await _valtavanService.GetOverviewGroceryLists();
            groceryLists = overviews.ToList();
        }

        private async Task DeleteGroceryListAsync(string id)
        {
            await _valtavanService.DeleteGroceryList(id);
            // First throws if the id is not in the local list. Removal happens only after the
            // service delete returns, so a failed delete leaves the row in place.
            var groceryList = groceryLists.First(i => i.Id == id);
            groceryLists.Remove(groceryList);
        }
    }
}
