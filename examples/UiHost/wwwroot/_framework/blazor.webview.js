// UiHost's stand-in for the BlazorWebView's script, which 003's index.html loads: it starts Blazor
// Server and adds 003's root component (registered in Program.cs as "app") to the #app element,
// as MainWindow.CompleteInitialization does with Selector "#app".
(function () {
    var script = document.createElement('script');
    script.src = '_framework/blazor.server.js';
    script.setAttribute('autostart', 'false');
    script.onload = function () {
        Blazor.start().then(function () {
            return Blazor.rootComponents.add(document.getElementById('app'), 'app', {});
        });
    };
    document.head.appendChild(script);
})();
