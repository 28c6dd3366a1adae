// Stand-in for the Append.Blazor.Printing package's script: prints markup or a document address
// from a hidden frame through the browser's print dialog.
window.appendPrinting = {
    print: function (printable, isMarkup) {
        var frame = document.createElement("iframe");
        frame.style.position = "fixed";
        frame.style.width = "0";
        frame.style.height = "0";
        frame.style.border = "0";
        frame.onload = function () {
            frame.contentWindow.focus();
            frame.contentWindow.print();
            setTimeout(function () { frame.remove(); }, 60000);
        };
        if (isMarkup) {
            frame.srcdoc = printable;
        } else {
            frame.src = printable;
        }
        document.body.appendChild(frame);
    }
};
