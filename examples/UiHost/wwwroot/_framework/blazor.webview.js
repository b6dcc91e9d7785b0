// UiHost's stand-in for the BlazorWebView's script, which 003's index.html loads: it starts Blazor
// Server and adds 003's root component (registered in Program.cs as "app") to the #app element,
// as MainWindow.CompleteInitialization does with Selector "#app". It also shows the eBay sign-in page in
// place of the screens when the program asks for it (MainWindow's ShoweBayLoginPageMessage handler), and the
// program's latest message above the screens (MainWindow's row 0).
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
var messageRow = document.createElement('div');
messageRow.style.padding = '6px';
document.body.insertBefore(messageRow, document.body.firstChild);
setInterval(function () {
    fetch('/MainWindowMessage').then(function (response) { return response.json(); }).then(function (message) {
        messageRow.textContent = message.content || '';
        messageRow.style.color = message.type === 'Error' ? 'red' : message.type === 'Warning' ? 'darkorange' : 'black';
    }).catch(function () { });
    fetch('/eBayLoginPane').then(function (response) {
        return response.status === 200 ? response.text() : null;
    }).then(function (url) {
        if (url) { window.location.href = url; }
    }).catch(function () { });
}, 1000);
