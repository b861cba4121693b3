using System.Text;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using OpenMcdf;
using Plugins.CustomTitle;
using static Plugins.Tests.TestHost;

namespace Plugins.Tests;

public class CustomTitleTests
{
    private static readonly CustomTitleRetreiver Retreiver = Instance.DocumentRetreivers.OfType<CustomTitleRetreiver>().Single();
    private static readonly string SettingsFile = Retreiver.GetLocalRulesFilePath();

    static CustomTitleTests()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(SettingsFile));
        File.WriteAllText(SettingsFile, string.Join(Environment.NewLine,
            "notepad\t^(.*?) - Notepad$",
            "code\t^(?<file>.+?) - (?<project>.+?) - Code$\t\t\t${project}/${file}",
            "mail\t^(.*?) - .*? - Mail$\t^.*? - (.*?) - Mail$",
            ""));
    }

    /// <summary>The document for the window, once the rules file has been read.</summary>
    private static DocumentInfo Find(ApplicationInfo application)
    {
        for (var tries = 0; tries < 50; tries++, Thread.Sleep(100))
        {
            var document = Instance.GetDocument(application);
            if (document != null)
                return document;
        }
        return null;
    }

    [Fact]
    public void PlainRuleTakesTheFirstCaptureAsGroupAndName()
    {
        var document = Find(App("Notepad", 1, "report.txt - Notepad"));

        Assert.Equal(("report.txt", "report.txt", "Custom Title"), (document.DocumentGroupName, document.DocumentName, document.DocumentType));
    }

    [Fact]
    public void NamePatternUsesNamedGroups()
    {
        var document = Find(App("code", 2, "main.cs - shop - Code"));

        Assert.Equal(("shop/main.cs", "shop/main.cs"), (document.DocumentGroupName, document.DocumentName));
    }

    [Fact]
    public void GroupRegexGivesTheName()
    {
        var document = Find(App("mail", 3, "Invoice - Bob - Mail"));

        Assert.Equal(("Invoice", "Bob"), (document.DocumentGroupName, document.DocumentName));
    }

    [Fact]
    public void ProcessWithoutRuleHasNoDocument()
    {
        Assert.NotNull(Find(App("notepad", 4, "todo.txt - Notepad")));

        Assert.Null(Retreiver.GetDocument(App("wordpad", 4, "todo.txt - Notepad")));
    }

    [Fact]
    public void RulesAreReadAgainAfterTheFileChanges()
    {
        Assert.NotNull(Find(App("notepad", 5, "a.txt - Notepad")));
        Assert.Null(Retreiver.GetDocument(App("wiki", 5, "Home - Wiki")));

        File.AppendAllText(SettingsFile, "wiki\t^(.*?) - Wiki$" + Environment.NewLine);

        Assert.Equal("Home", Find(App("wiki", 5, "Home - Wiki"))?.DocumentGroupName);

        // An editor that saves by renaming a temporary file onto the rules file.
        File.WriteAllText(SettingsFile + ".tmp", File.ReadAllText(SettingsFile) + "blog\t^(.*?) - Blog$" + Environment.NewLine);
        File.Move(SettingsFile + ".tmp", SettingsFile, overwrite: true);

        Assert.Equal("Draft", Find(App("blog", 5, "Draft - Blog"))?.DocumentGroupName);
    }

    [Fact]
    public void JumpListResolvesTheFullPath()
    {
        var source = Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Recent), "AutomaticDestinations")).FullName;
        WriteJumpList(Path.Combine(source, "9b9cdc69c1c24e2c.automaticDestinations-ms"), "/work/other.txt", "/work/plan.txt");

        var document = Find(App("notepad", 6, "plan.txt - Notepad"));

        Assert.Equal(("plan.txt", "/work/plan.txt"), (document.DocumentGroupName, document.DocumentName));
    }

    [Fact]
    public void TitleResultIsKeptForTheWindowOnceTheJumpListTriesAreUsedUp()
    {
        var source = Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Recent), "AutomaticDestinations")).FullName;
        var window = App("notepad", 9, "notes.txt - Notepad");
        for (var tries = 0; tries < 3; tries++)
            Assert.Equal("notes.txt", Find(window).DocumentName);

        WriteJumpList(Path.Combine(source, "0123456789abcdef.automaticDestinations-ms"), "/work/notes.txt");

        Assert.Equal("notes.txt", Find(window).DocumentName);
        Assert.Equal("/work/notes.txt", Find(App("notepad", 10, "notes.txt - Notepad")).DocumentName);
    }

    /// <summary>A jump list as Windows 10 writes it: a compound file whose DestList stream lists the recent files.</summary>
    private static void WriteJumpList(string path, params string[] recentFiles)
    {
        using var root = RootStorage.Create(path);
        using var writer = new BinaryWriter(root.CreateStream("DestList"));
        writer.Write(4);
        writer.Write(recentFiles.Length);
        writer.Write(new byte[24]);
        foreach (var recentFile in recentFiles)
        {
            writer.Write(new byte[96]);
            writer.Write(DateTime.Now.ToFileTime());
            writer.Write(new byte[24]);
            writer.Write((ushort)recentFile.Length);
            writer.Write(Encoding.Unicode.GetBytes(recentFile));
            writer.Write(0);
        }
    }
}
