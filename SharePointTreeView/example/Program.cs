// The shortest program that opens TreeViewForm and prints what the user picked.
// Usage: mono Example.exe <site URLs separated by ";"> [LimitToContentTypes] [ShowFolders] [ShowCopyMove]
// or all fourteen settings in the constructor's order.
using System;
using System.Windows.Forms;
using SharePointTreeView;

public static class Program
{
    [STAThread]
    public static void Main(string[] args)
    {
        string[] s = args.Length == 14 ? args : new[] { args.Length > 0 ? args[0] : "", "Yes", "No", "", "", "", "", "80", "", "", "",
            args.Length > 1 ? args[1] : "", args.Length > 2 ? args[2] : "Yes", args.Length > 3 ? args[3] : "Yes" };
        TreeViewForm form = new TreeViewForm(s[0], s[1], s[2], s[3], s[4], s[5], s[6], int.Parse(s[7]), s[8], s[9], s[10], s[11], s[12], s[13]);
        Application.Run(form);
        Console.WriteLine("saveLocation=" + form.saveLocation);
        Console.WriteLine("webURL=" + form.webURL);
        Console.WriteLine("libraryName=" + form.libraryName);
        Console.WriteLine("copyMove=" + form.copyMove);
    }
}
