using UnityEngine;
using Xunit;

public class CameraTests
{
    [Fact]
    public void LevelRunsTenSecondsAndTheIntroMovesTheCamera()
    {
        Level level = Run.Level();
        Run.Script(level);
        Assert.Equal(10, Time.time, 2);
        Assert.Equal(2, level.camera.transform.position.y, 2);
        Assert.Equal(3.5f, level.camera.orthographicSize, 2);
    }
}
