/*
 * Checks that GetMinCommonPath cuts back to a whole folder that every path shares, not merely to a
 * shared prefix of names.
 */
using Brilara.Common.Core;
using Xunit;

namespace Brilara.Tests;

public class CobToolsTests
{
    [Fact]
    public void MinCommonPathStopsAtTheLastFolderAllPathsShare()
    {
        string root = Path.DirectorySeparatorChar + "data" + Path.DirectorySeparatorChar;
        // Here "b" and "bc" share the letter b, yet the result is only the root folder with its
        // trailing separator.
        Assert.Equal(root, CobTools.GetMinCommonPath([root + "b" + Path.DirectorySeparatorChar + "x", root + "bc" + Path.DirectorySeparatorChar + "y"]));
        Assert.Equal(root + "b" + Path.DirectorySeparatorChar, CobTools.GetMinCommonPath([root + "b" + Path.DirectorySeparatorChar + "x", root + "b" + Path.DirectorySeparatorChar + "y"]));
    }
}
