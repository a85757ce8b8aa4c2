// Document clicks for a dropdown (JSAdapter.CreateClickModule): every click is reported to .NET, which
// then asks isBodyClick whether it landed outside its dropdown, to close it.
export function createClickModule() {
    let handler = null;
    let lastClickPath = [];

    return {
        setupClickDocumentHandler(dotnetRef) {
            this.disposeClickDocumentHandler();

            handler = event => {
                // The path is kept rather than the target: the click may re-render the dropdown and
                // take the target out of the document before isBodyClick is asked.
                lastClickPath = event.composedPath();
                dotnetRef.invokeMethodAsync('OnClickDocument');
            };

            document.addEventListener('click', handler);
        },

        isBodyClick(element) {
            return !lastClickPath.includes(element);
        },

        disposeClickDocumentHandler() {
            if (handler) document.removeEventListener('click', handler);

            handler = null;
            lastClickPath = [];
        }
    };
}
