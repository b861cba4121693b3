using static Plugins.Tests.TestHost;

namespace Plugins.Tests;

public class ComRetrieverTests
{
    [Theory]
    [InlineData("AcrobatRetreiver", "acrord32")]
    [InlineData("AutoCADRetriever", "ACAD")]
    [InlineData("InventorRetriever", "INVENTOR")]
    [InlineData("VisioRetriever", "visio")]
    public void AnswersOnlyForItsOwnProcessAndFindsNoDocumentWithoutItsProgram(string retreiverName, string process)
    {
        var retreiver = Instance.DocumentRetreivers.Single(r => r.GetType().Name == retreiverName);
        var others = new[] { "notepad", process + "2", "AcroRd32", "acad", "Inventor", "Visio" }
            .Where(p => !p.Equals(process, StringComparison.OrdinalIgnoreCase));

        foreach (var other in others)
            Assert.Empty(ErrorsWhile(() => Assert.Null(retreiver.GetDocument(App(other)))));
        Assert.NotEmpty(ErrorsWhile(() => Assert.Null(Instance.GetDocument(App(process)))));
    }
}
