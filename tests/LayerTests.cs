using Xunit;

[Collection("engine")]
public class LayerTests : EngineTest
{
    const string Square = "PC@1|PZ_0@Z|LC_0@255000000|N_0_0@0,0|N_0_1@10,0|N_0_2@10,10|N_0_3@0,10|NC_0@4|";

    [Fact]
    public void SerializedLayerLoadsBackAsTheSamePaths()
    {
        Start();
        var layer = new Layer(new LineDrawer(150, 110), null);
        layer.loadFromText(Square);
        string text = layer.GetSerializeData();
        Assert.Contains("@10,10|", text);
        var copy = new Layer(new LineDrawer(150, 110), null);
        copy.loadFromText(text);
        Assert.Equal(text, copy.GetSerializeData());
        Assert.Equal(4, copy.NodeCount);
    }
}
