using UnityEngine;



//Adds CopyToClipboard() extension on string objects.

public static class ClipboardExtension {

    /// <summary>
    /// Copies the string to the system clipboard.
    /// </summary>
    public static void CopyToClipboard (this string str) {

        // TextEditor only carries the string so Copy can reach the system clipboard.
        TextEditor editor = new TextEditor { text = str };
        editor.SelectAll();
        editor.Copy();
    }
}
