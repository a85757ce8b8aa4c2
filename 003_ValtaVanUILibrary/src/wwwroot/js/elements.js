// Small DOM helpers for JSAdapter.

// Selects the whole value of an input when it gets focus, so typing replaces it.
export function selectInputText(id) {
    const input = document.getElementById(id);

    if (!input) return;

    input.focus();
    input.select();
}

// Scrolls a swipe row back, hiding its delete cell again.
export function scrollToLeft(element) {
    if (element) element.scrollLeft = 0;
}

// Opens the file picker of a hidden file input.
export function clickFileInput(id) {
    document.getElementById(id)?.click();
}
