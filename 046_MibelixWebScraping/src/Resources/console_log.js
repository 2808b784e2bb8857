// console_log: leitet console.log zusätzlich an den Host (JavascriptConsoleLogger.LogMessage), wenn er als Host-Objekt bereitsteht.
(function () {
    var log = console.log;
    console.log = function () {
        log.apply(console, arguments);
        try {
            var host = window.chrome && window.chrome.webview && window.chrome.webview.hostObjects;
            if (host && host.javascriptConsoleLogger) {
                host.javascriptConsoleLogger.LogMessage(JSON.stringify(Array.prototype.slice.call(arguments)));
            }
        } catch (e) { }
    };
})();
