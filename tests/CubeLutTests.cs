/*
 * Checks CubeLut.TryParse and Sample on a two-point table read back from a temporary file, and
 * that four malformed texts each fail with a null table and an error naming the reason.
 */
using System.IO;
using SBGVisuals;
using Xunit;

public class CubeLutTests
{
    [Fact]
    public void ReadsACubeFileWrittenToDisk()
    {
        string path = Path.Combine(Path.GetTempPath(), "sbg-test-" + System.Guid.NewGuid() + ".cube");
        // Red changes fastest across the eight rows, so the table maps each colour to itself and
        // sampling (0.5, 0.25, 1) must give it back.
        File.WriteAllText(path, "TITLE \"t\"\nLUT_3D_SIZE 2\n" + string.Join("\n", new[] {
            "0 0 0", "1 0 0", "0 1 0", "1 1 0", "0 0 1", "1 0 1", "0 1 1", "1 1 1" }) + "\n");
        Assert.True(CubeLut.TryParse(File.ReadAllText(path), out var t, out var err), err);
        File.Delete(path);
        Assert.Equal(2, t.Size);
        CubeLut.Sample(t, 0.5f, 0.25f, 1f, out float r, out float g, out float b);
        Assert.Equal(0.5f, r, 3); Assert.Equal(0.25f, g, 3); Assert.Equal(1f, b, 3);
    }

    [Theory]
    [InlineData("LUT_3D_SIZE 1\n", "size must be")]
    [InlineData("LUT_3D_SIZE 2\n0 0 x\n", "not three numbers")]
    [InlineData("0 0 0\n", "before LUT_3D_SIZE")]
    [InlineData("LUT_3D_SIZE 2\n0 0 0\n", "1 entries, size 2 needs 8")]
    public void RejectsBadFilesWithTheirReason(string text, string reason)
    {
        Assert.False(CubeLut.TryParse(text, out var t, out var err));
        Assert.Null(t);
        Assert.Contains(reason, err);
    }
}
