// Infinite scrolling for the feeds (JSAdapter.CreateScrollModule): asks .NET for more items whenever
// the loader element at the end of the feed comes into view. An IntersectionObserver sees nothing of a
// page that its page stack keeps hidden, and the loader is looked up again whenever the feed changes,
// because it is rendered only while there is more to load.
export function createScrollModule(loaderId, feedId) {
    let intersectionObserver = null;
    let mutationObserver = null;
    let loader = null;
    let loading = false;

    function observeLoader() {
        const current = document.getElementById(loaderId);

        if (current === loader) return;

        if (loader) intersectionObserver.unobserve(loader);

        loader = current;

        if (loader) intersectionObserver.observe(loader);
    }

    return {
        setupScrollHandler(dotnetRef) {
            this.disposeScrollHandler();

            const feed = document.getElementById(feedId);

            if (!feed) return;

            const observer = new IntersectionObserver(entries => {
                if (loading || !entries.some(entry => entry.isIntersecting)) return;

                loading = true;

                dotnetRef.invokeMethodAsync('OnLoadMoreFeed')
                    .then(() => {
                        // Observing again reports the loader's current state, so a loader still in
                        // view after a short page asks for the next one.
                        if (observer === intersectionObserver && loader) {
                            observer.unobserve(loader);
                            observer.observe(loader);
                        }
                    })
                    .catch(error => console.error(error))
                    .finally(() => loading = false);
            });

            intersectionObserver = observer;
            mutationObserver = new MutationObserver(observeLoader);
            mutationObserver.observe(feed, { childList: true, subtree: true });

            observeLoader();
        },

        disposeScrollHandler() {
            intersectionObserver?.disconnect();
            mutationObserver?.disconnect();

            intersectionObserver = null;
            mutationObserver = null;
            loader = null;
            loading = false;
        }
    };
}
