// Saves text or a DotNetStreamReference as a file through a Blob and a temporary link.
window.downloadFile = async function (fileName, content) {
    const data = typeof content === "string" ? content : await content.arrayBuffer();
    const url = URL.createObjectURL(new Blob([data]));
    const anchor = document.createElement("a");
    anchor.href = url;
    anchor.download = fileName;
    anchor.click();
    anchor.remove();
    URL.revokeObjectURL(url);
};
