// Functions that SharedUserInterface's BasePage calls through IJSRuntime.

window.setTitle = function (title) {
    document.title = title;
};

window.setDescription = function (description) {
    var meta = document.querySelector('meta[name="description"]');
    if (meta) {
        meta.setAttribute("content", description);
    }
};

// Read into SharedUserInterface.Models.WindowDimension (Width, Height).
window.getWindowDimensions = function () {
    return { width: window.innerWidth, height: window.innerHeight };
};

// Sends the event to Google Analytics when the page has it loaded; otherwise does nothing.
window.fireGoogleEvent = function (eventName) {
    if (typeof window.gtag === "function") {
        window.gtag("event", eventName);
    }
};

// The top bar's links call this to fold the collapsed (narrow window) menu after a choice.
window.closeNavMenu = function () {
    document.querySelectorAll(".navbar-collapse.show").forEach(function (menu) {
        menu.classList.remove("show");
    });
};
