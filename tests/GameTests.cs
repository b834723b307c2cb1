/*
 * Tests the game's commands against one shared Scene built from Story.yarn. The static constructor
 * captures the first screen once. Before each test, the instance constructor stops every sound and
 * issues CharacterPosition 0 for all four characters. Play then swaps the runner's script for a
 * one-node "Test" story, starts it and runs frames. Each test checks portrait positions, facing,
 * sprites, sound sources, cover alpha or captured console output. Tests run one at a time because
 * the engine's behaviours, tweens and time are static.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The engine stand-in is one per process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GameTests
{
    private static readonly string Story = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Story.yarn"));
    /// <summary>
    /// This field is not readonly because the reload test replaces it, and every later test uses
    /// the rebuilt scene.
    /// </summary>
    private static Scene Scene = Scene.Build(Story);
    private static readonly string FirstScreen;

    static GameTests()
    {
        // This runs 6 frames, enough for startup methods and Awake and Start to run, before any
        // test's reset touches the scene.
        Scene.Run(0.1f);
        FirstScreen = Scene.Screen();
    }

    /// <summary>
    /// xUnit makes a new instance for every test, so this reset runs before each one.
    /// </summary>
    public GameTests()
    {
        Play("<<StopPlayAllSound>>\n<<CharacterPosition 林宇航 0>>\n<<CharacterPosition 林雨琪 0>>\n<<CharacterPosition 林书 0>>\n<<CharacterPosition 陈启君 0>>");
    }

    private static void Play(string body, float seconds = 1f)
    {
        // Jump finds the node by its "title: Test" header and clears any option blocks left from
        // the previous story.
        Scene.runner.yarnScript = "title: Test\n---\n" + body + "\n===\n";
        Scene.runner.StartDialogue("Test");
        // With seconds 0, no frame runs, so only what the command handlers did synchronously
        // inside StartDialogue is visible.
        Scene.Run(seconds);
    }

    private static string Log(Action action)
    {
        // The engine's Debug methods write to Console, so redirecting Console.Out captures them.
        // The finally block restores the output even when the action throws.
        var console = Console.Out;
        var log = new StringWriter();
        Console.SetOut(log);
        try { action(); }
        finally { Console.SetOut(console); }
        return log.ToString();
    }

    private static Character Get(string name) => Character.GetCharacter(name);
    private static Vector2 At(string name) => Get(name)._rectTransform.anchoredPosition;
    private static float Facing(string name) => Get(name)._rectTransform.rotation.eulerAngles.y;
    private static AudioSource[] Sounds() => Scene.audioManager.gameObject.GetComponents<AudioSource>();

    [Fact]
    public void StartingTheSceneShowsTheFirstLine()
    {
        Assert.StartsWith("林雨琪: 哥哥，外面下雨了。\n", FirstScreen);
    }

    [Fact]
    public void LoadingTheSceneAgainStartsTheStoryOverWithTheNewCharacters()
    {
        // Destroying with no delay acts at once and also destroys the stage's portraits. The
        // runner and the other UI scripts share one GameObject, so they all go together.
        foreach (var part in new Component[] { Scene.stage, Scene.audioManager, Scene.nameText, Scene.chatText, Scene.options, Scene.cover, Scene.runner })
            UnityEngine.Object.Destroy(part.gameObject);
        Scene = Scene.Build(Story);
        Scene.Run(0.1f);
        Assert.Equal(FirstScreen, Scene.Screen());
    }

    [Fact]
    public void CharacterPositionSlidesInMovesBetweenSlotsAndLeaves()
    {
        // At 1f / 60 only one frame runs: x is already at its slot while y is still near its
        // off-stage start.
        Play("<<CharacterPosition 林书 1>>", 1f / 60);
        Assert.Equal(-700, At("林书").x);
        Assert.True(At("林书").y < -1000);
        Scene.Run(1f);
        Assert.Equal(new Vector2(-700, -80), At("林书"));
        Assert.Equal(180, Facing("林书"));

        Play("<<CharacterPosition 林书 6>>", 0.5f);
        Assert.Equal(700, At("林书").x);
        Assert.True(At("林书").y < -1000);
        Assert.Equal(0, Facing("林书"));
        Scene.Run(0.5f);
        Assert.Equal(new Vector2(700, -80), At("林书"));

        Play("<<CharacterPosition 林书 7>>");
        Assert.Equal(new Vector2(700, -1100), At("林书"));
        Assert.Equal(-1, Get("林书").nowPos);
    }

    [Fact]
    public void TakenSlotIsRefusedAndOffStageToOffStageDoesNothing()
    {
        Play("<<CharacterPosition 林书 2>>");
        var before = At("陈启君");
        var log = Log(() => Play("<<CharacterPosition 林雨琪 2>>\n<<CharacterPosition 陈启君 9>>"));
        Assert.Contains("目标已有位置", log);
        Assert.Equal(-1, Get("林雨琪").nowPos);
        Assert.Equal(-1100, At("林雨琪").y);
        Assert.Equal(-1, Get("陈启君").nowPos);
        Assert.Equal(before, At("陈启君"));
    }

    [Fact]
    public void StageDrawsInnerSlotsOnTopOfEachSide()
    {
        Play("<<CharacterPosition 林宇航 1>>\n<<CharacterPosition 林雨琪 3>>\n<<CharacterPosition 林书 4>>\n<<CharacterPosition 陈启君 6>>");
        Assert.Equal(new[] { "陈启君", "林书", "林宇航", "林雨琪" }, Scene.stage.transform.Cast<Transform>().Select(t => t.name));
    }

    [Fact]
    public void CharacterSpriteSwitchesToAKnownExpressionOnly()
    {
        Play("<<CharacterSprite 林书 林书_normal>>", 0);
        Assert.Equal("林书_normal", Get("林书").GetComponent<UnityEngine.UI.Image>().sprite.name);
        Play("<<CharacterSprite 林书 林书_smile>>\n<<CharacterSprite 林书 林书_angry>>", 0);
        Assert.Equal("林书_smile", Get("林书").GetComponent<UnityEngine.UI.Image>().sprite.name);
    }

    [Fact]
    public void SpeakerBouncesTwiceToRestWithoutStacking()
    {
        Play("<<CharacterPosition 林书 2>>");
        Play("林书: 我说第一句。\n林书: 我说第二句。", 0.2f);
        // The third argument is a tolerance: after 12 frames, y must be within 0.5 of -40.
        Assert.Equal(-40, At("林书").y, 0.5f);
        Scene.runner.Continue();
        Scene.Run(0.6f);
        Assert.Equal(new Vector2(-450, -80), At("林书"));
    }

    [Fact]
    public void MoveInterruptedByABounceEndsAtTheNewSlot()
    {
        Play("<<CharacterPosition 林书 2>>");
        Play("<<CharacterPosition 林书 5>>\n……\n林书: 我换个位置。", 0.2f);
        Scene.runner.Continue();
        Scene.Run(1f / 60);
        Assert.Equal(0, Facing("林书"));
        Scene.Run(1f);
        Assert.Equal(new Vector2(450, -80), At("林书"));
    }

    [Fact]
    public void TranslatedSpeakerBouncesAndAnUnknownOneMovesNobody()
    {
        Play("<<CharacterPosition 林书 3>>");
        Play("<<AddTranslate 小书 林书>>\n小书: 我是小书。\n路人: 我谁也不是。", 0.2f);
        Assert.Equal(-40, At("林书").y, 0.5f);
        Scene.Run(1f);
        Scene.runner.Continue();
        Scene.Run(0.2f);
        Assert.Equal(-80, At("林书").y);
    }

    [Fact]
    public void LoopingSoundStaysWhileOneShotsEndAfterTheirLength()
    {
        // The asset list holds only bgm and door, so rain is expected to be reported. After 15
        // frames the half-second door sounds are still present, and after another 30 frames (0.75
        // s in all) only the looping bgm remains.
        var log = Log(() => Play("<<PlaySound bgm>>\n<<PlaySound door false>>\n<<PlaySound door false>>\n<<PlaySound rain>>", 0.25f));
        Assert.Contains("rain", log);
        Assert.Equal(new[] { "bgm True", "door False", "door False" }, Sounds().Select(s => $"{s.clip.name} {s.loop}"));
        Scene.Run(0.5f);
        Assert.Equal(new[] { "bgm True" }, Sounds().Select(s => $"{s.clip.name} {s.loop}"));
    }

    [Fact]
    public void StopPlaySoundFadesOutOnlyThatClip()
    {
        Play("<<PlaySound bgm>>\n<<PlaySound door>>\n<<StopPlaySound bgm>>", 0.15f);
        // Index 0 is bgm, the first source added.
        Assert.InRange(Sounds()[0].volume, 0.01f, 0.99f);
        Scene.Run(0.2f);
        Assert.Equal("door", Assert.Single(Sounds()).clip.name);
        Assert.Equal(1f, Sounds()[0].volume);
    }

    [Fact]
    public void StopPlayAllSoundRemovesEverySourceAtOnce()
    {
        Play("<<PlaySound bgm>>\n<<PlaySound door false>>\n<<StopPlayAllSound>>", 0);
        Assert.Empty(Sounds());
    }

    [Fact]
    public void CoverFadesInWhileOptionsShowAndOutAfterTheChoice()
    {
        Play("-> 留下\n-> 离开", 0.1f);
        Assert.InRange(Scene.cover.color.a, 0.01f, 0.99f);
        Scene.Run(0.2f);
        Assert.Equal(1f, Scene.cover.color.a);
        // Index 1 selects the second option.
        Scene.runner.SelectOption(1);
        Scene.Run(0.3f);
        Assert.Empty(Scene.options.Cast<Transform>());
        Assert.Equal(0f, Scene.cover.color.a);
    }

    [Fact]
    public void QuitMakesThePlayerQuit()
    {
        Play("<<Quit>>", 0);
        // The flag is read and reset before the assertion, so a failure cannot leave quitting set,
        // which would make Scene.Run skip every frame in later tests.
        var quitting = Engine.quitting;
        Engine.quitting = false;
        Assert.True(quitting);
    }
}
