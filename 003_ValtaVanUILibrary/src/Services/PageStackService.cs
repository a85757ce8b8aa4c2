/*
 * Keeps one navigation stack of rendered pages per tab for a Blazor UI, and each entry pairs a
 * RenderFragment with a fresh GUID string. The push methods build a fragment from a component type
 * and its parameters and push it onto the current tab, a given tab, or a freshly reset tab. They
 * then raise OnChange with the affected tab, and setting CurrentTab raises OnTabChanged. GetPages
 * returns a tab's pages from bottom to top and flags the top one. When PopPage empties the current
 * tab, or SetDefaults finds a tab empty, the tab's landing component is pushed back. Initialize
 * supplies the username that the profile landing page receives.
 */
using ValtaVan.UILibrary.Components.Groceries;
using ValtaVan.UILibrary.Components.HomeFeed;
using ValtaVan.UILibrary.Components.LogFood;
using ValtaVan.UILibrary.Components.Profile;
using ValtaVan.UILibrary.Components.Search;
using ValtaVan.UILibrary.Services.Interfaces;
using Microsoft.AspNetCore.Components;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ValtaVan.UILibrary.Services
{
    public class PageStackService : IPageStackService
    {
        /// <summary>
        /// Stacks are created lazily per tab, and IsEmpty treats a missing key the same as an empty
        /// stack.
        /// </summary>
        private IDictionary<TabType, Stack<(RenderFragment, string)>> _popupStack = new Dictionary<TabType, Stack<(RenderFragment, string)>>();
        private TabType _currentTab = TabType.Home;
        private string _username;

        public event PageStackEvent OnChange;
        public event TabChangedNotification OnTabChanged;

        public void Initialize(string username)
        {
            _username = username;
        }

        public void ResetStacks()
        {
            _popupStack = new Dictionary<TabType, Stack<(RenderFragment, string)>>();
            CurrentTab = TabType.Home;
        }

        public void PushPage<T>(Dictionary<string, object> parameters = null)
           where T : ComponentBase
        {
            RenderFragment fragment = CreateFragment<T>(parameters);

            if (!_popupStack.ContainsKey(_currentTab))
            {
                _popupStack[_currentTab] = new Stack<(RenderFragment, string)>();
            }
            // The GUID gives each entry a distinct identifier even when the same component is
            // pushed twice.
            _popupStack[_currentTab].Push((fragment, Guid.NewGuid().ToString()));
            OnChange?.Invoke(_currentTab);
        }

        public void NavigateToPageOnSpecifiedTab<T>(TabType tabType, Dictionary<string, object> parameters = null) where T : ComponentBase
        {
            RenderFragment fragment = CreateFragment<T>(parameters);

            // Discards any existing history on the target tab, so the new page becomes that tab's
            // only entry.
            _popupStack[tabType] = new Stack<(RenderFragment, string)>();
            _popupStack[tabType].Push((fragment, Guid.NewGuid().ToString()));
            // Skips the setter when already on that tab, so OnTabChanged fires only on an actual
            // switch.
            if (CurrentTab != tabType)
            {
                CurrentTab = tabType;
            }
            OnChange?.Invoke(_currentTab);
        }

        public void PushPageOnSpecificStack<T>(TabType tabType, Dictionary<string, object> parameters = null) where T : ComponentBase
        {
            RenderFragment fragment = CreateFragment<T>(parameters);

            if (!_popupStack.ContainsKey(tabType))
            {
                _popupStack[tabType] = new Stack<(RenderFragment, string)>();
            }
            _popupStack[tabType].Push((fragment, Guid.NewGuid().ToString()));
            OnChange?.Invoke(tabType);
        }

        public void PopPage()
        {
            if (_popupStack.ContainsKey(_currentTab) && _popupStack[_currentTab].Count > 0)
            {
                _popupStack[_currentTab].Pop();

                if (_popupStack[_currentTab].Count == 0)
                {
                    // Calls the private PushPage(TabType) overload to restore the landing page, so
                    // OnChange fires twice: once inside PushPageOnSpecificStack and once below.
                    PushPage(_currentTab);
                }
                OnChange?.Invoke(_currentTab);
            }
        }

        public void PopPageTwice()
        {
            // Unlike PopPage there are no checks: the current tab's stack must exist and hold at
            // least two pages, or the lookup or Pop throws.
            _popupStack[_currentTab].Pop();
            _popupStack[_currentTab].Pop();
            OnChange?.Invoke(_currentTab);
        }

        public void ResetTabDontNavigate(TabType tabType)
        {
            if (_popupStack.ContainsKey(tabType) && _popupStack[tabType].Count > 0)
            {
                // Empties the stack without restoring a landing page or switching tabs, and
                // OnChange fires only if something was removed.
                while (_popupStack[tabType].Count > 0)
                {
                    _popupStack[tabType].Pop();
                }
                OnChange?.Invoke(tabType);
            }
        }

        public (RenderFragment, string, bool)[] GetPages(TabType tabType)
        {
            if (!_popupStack.ContainsKey(tabType))
            {
                // Even a read creates an empty stack for an unseen tab.
                _popupStack[tabType] = new Stack<(RenderFragment, string)>();
            }
            // Stack.ToArray yields top-first order, and reversing puts the bottom page at index 0.
            // For pushes A, B, C the result is A, B, C, with only C flagged true.
            var pages = _popupStack[tabType].ToArray();
            Array.Reverse(pages);
            var returnValues = new (RenderFragment, string, bool)[pages.Length];
            for (var i = 0; i < pages.Length; i++)
            {
                returnValues[i] = (pages[i].Item1, pages[i].Item2, i == pages.Length - 1);  // true for the last item
            }
            return returnValues;
        }

        public bool IsEmpty(TabType tabType)
        {
            return !_popupStack.TryGetValue(tabType, out var stack) || stack.Count == 0;
        }

        public void SetDefaults(TabType tabType)
        {
            if (!_popupStack.ContainsKey(tabType))
            {
                _popupStack[tabType] = new Stack<(RenderFragment, string)>();
            }
            if (_popupStack[tabType].Count == 0)
            {
                PushPage(tabType);
            }
        }

        private static RenderFragment CreateFragment<T>(Dictionary<string, object> parameters) where T : ComponentBase
        {
            return builder =>
            {
                // The component takes sequence 0 and each parameter takes 1, 2 and so on, in
                // dictionary enumeration order.
                var sequence = 0;
                builder.OpenComponent(sequence, typeof(T));
                if (parameters != null)
                {
                    foreach (var parameter in parameters)
                    {
                        sequence++;
                        builder.AddAttribute(sequence, parameter.Key, parameter.Value);
                    }
                }
                builder.CloseComponent();
            };
        }

        /// <summary>
        /// Maps each tab to its landing component; a tab value not listed pushes nothing.
        /// </summary>
        private void PushPage(TabType tabType)
        {
            switch (tabType)
            {
                case TabType.Home:
                    PushPageOnSpecificStack<HomeLandingPage>(tabType);
                    break;

                case TabType.Search:
                    PushPageOnSpecificStack<SearchPage>(tabType);
                    break;

                case TabType.Log:
                    PushPageOnSpecificStack<LogPage>(tabType);
                    break;

                case TabType.Groceries:
                    PushPageOnSpecificStack<GroceriesOverview>(tabType);
                    break;

                case TabType.Profile:
                    // Passes _username, which is null until Initialize has been called.
                    var parameters = ProfilePage.GetParameters(_username, false, false, false);
                    PushPageOnSpecificStack<ProfilePage>(tabType, parameters);
                    break;
            }
        }

        public TabType CurrentTab
        {
            get
            {
                return _currentTab;
            }
            set
            {
                // Every assignment raises OnTabChanged, even when the value is unchanged.
                _currentTab = value;
                OnTabChanged?.Invoke(_currentTab);
            }
        }
    }
}
