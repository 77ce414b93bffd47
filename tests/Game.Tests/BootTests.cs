/*
 * Runs Splash holding only IntroLogos, with an empty Login scene next, and checks three points:
 * the logos choose Login, they are still fading at 1.3 s while Splash is active, and by 1.8 s
 * Login is active and the logos object is gone.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class BootTests : EngineTest
{
    [Fact]
    public void SplashShowsTheLogosThenAsksForTheNextScene()
    {
        Engine.Scenes["Splash"] = new[] { typeof(IntroLogos) };
        Engine.Scenes["Login"] = Type.EmptyTypes;
        SceneManager.LoadScene("Splash");
        Engine.Tick(0.1f);
        var logos = UnityEngine.Object.FindObjectOfType<IntroLogos>();
        Assert.Equal("Login", logos.NextScene);

        Engine.Run(1.2f);
        Assert.Equal("Splash", SceneManager.GetActiveScene().name);
        Assert.True(logos.FentaRioLogo.color.a < 1f);

        Engine.Run(0.5f);
        Assert.Equal("Login", SceneManager.GetActiveScene().name);
        Assert.True(logos == null);
    }
}
