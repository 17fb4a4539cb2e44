/*
 * Checks that FileOperations.Import reads a RootNode XML file into nested ContentNode lists and
 * keeps each node's name, its Collapsible, Disabled and Hidden flags and its Feature code.
 */
using System.IO;
using CTLUtil;
using Xunit;

namespace CTLUtil.Tests
{
    public class FileOperationsTests
    {
        [Fact]
        public void ImportReadsTheNestedTreeWithItsFlagsAndFeatureCodes()
        {
            string path = Path.GetTempFileName();
            // The feature code is taken from the FeaturesCodes table, so the expected value
            // follows that table.
            File.WriteAllText(path,
                "<RootNode>" +
                "<ContentNode Name=\"actions\" Collapsible=\"true\">" +
                "<ContentNode Name=\"email\" Feature=\"" + new FeaturesCodes().featuresCodes["pdfEmail"] + "\" Disabled=\"true\" />" +
                "<ContentNode Name=\"new\" Hidden=\"true\" />" +
                "</ContentNode>" +
                "</RootNode>");

            var root = (RootNode)FileOperations.Import(path);
            File.Delete(path);

            ContentType actions = Assert.Single(root.ContentNode);
            Assert.Equal("actions", actions.Name);
            Assert.True(actions.Collapsible);
            // A node written without a Feature attribute reads back as -1.
            Assert.Equal(-1, actions.Feature);
            Assert.Equal(2, actions.ContentNode.Count);
            Assert.True(actions.ContentNode[0].Disabled);
            // Attributes that are absent read as false.
            Assert.False(actions.ContentNode[0].Hidden);
            Assert.Equal(new FeaturesCodes().featuresCodes["pdfEmail"], actions.ContentNode[0].Feature);
            Assert.True(actions.ContentNode[1].Hidden);
            // Assert.Empty fails on null, so a leaf node must come back with an empty list rather
            // than null.
            Assert.Empty(actions.ContentNode[1].ContentNode);
        }
    }
}
