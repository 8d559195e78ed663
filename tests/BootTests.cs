using Evleren.Core;
using UnityEngine.SceneManagement;
using Xunit;

public class BootTests : ClientTest
{
    public BootTests(BackendFixture _backend) : base(_backend) { }

    [Fact]
    public void BootLoadsTheMenuScene()
    {
        RunUntil(() => scene.menu != null);
        Assert.Same(scene.appManager, AppManager.Instance);
        Assert.Contains("Menu", SceneManager.loadedScenes);
    }
}
