// Does the engine's part of starting the game: builds the scene in code, runs its frames, and
// takes the player's clicks from standard input, an empty line to go on and a number to choose.
using System;
using System.IO;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Yarn;
using Yarn.Unity;

// Runs the game as a console program. It reads a Yarn story from the first argument, or from
// Story.yarn beside the executable, and has Scene.Build assemble the stage, audio, texts, option
// container, cover and dialogue runner from engine objects. Each turn advances the scene one
// second (60 frames), and Screen then prints a text snapshot of it. An empty line continues the
// dialogue and a number picks the option listed under that number. The loop ends when the dialogue
// stops running, Application.Quit sets Engine.quitting, or input reaches end of file.
var story = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "Story.yarn");
var scene = Scene.Build(File.ReadAllText(story));
// Awake and Start of the components added in Build, and the methods marked
// RuntimeInitializeOnLoadMethod, first run inside this call, on the engine's first Step.
scene.Run(1f);
Console.Write(scene.Screen());
string click;
while (scene.runner.IsDialogueRunning && !Engine.quitting && (click = Console.ReadLine()) != null)
{
    // Input that is neither blank nor a number changes nothing but still runs another second and
    // reprints. A number n selects index n - 1, so typing 2 picks the option that Screen lists as
    // 2, since Screen numbers options by sibling index + 1.
    if (click.Trim() == "") scene.runner.Continue();
    else if (int.TryParse(click, out var option)) scene.runner.SelectOption(option - 1);
    scene.Run(1f);
    Console.Write(scene.Screen());
}

public class Scene
{
    public SortingController stage;
    public SimpleAudioManager audioManager;
    public TMP_Text nameText, chatText;
    public Transform options;
    public Image cover;
    public DialogueRunner runner;

    public static Scene Build(string story)
    {
        var scene = new Scene();
        scene.stage = new GameObject("Stage").AddComponent<SortingController>();
        // Each name becomes a portrait under the stage that starts at y -1100 with nowPos -1 and
        // is added to the stage's children list.
        foreach (var name in new[] { "林宇航", "林雨琪", "林书", "陈启君" })
        {
            var portrait = new GameObject(name);
            portrait.transform.SetParent(scene.stage.transform);
            ((RectTransform)portrait.transform).anchoredPosition = new(0, -1100);
            var character = portrait.AddComponent<Character>();
            character.characterName = name;
            character.nowPos = -1;
            character.spriteNames = new() { "normal", "smile" };
            // Sprites are named name_expression, for example 林书_normal and 林书_smile, and the image
            // starts with the first one.
            character.initSprites = character.spriteNames.Select(s => new Sprite { name = name + "_" + s }).ToList();
            portrait.AddComponent<Image>().sprite = character.initSprites[0];
            scene.stage.children.Add(character);
        }

        scene.audioManager = new GameObject("Audio").AddComponent<SimpleAudioManager>();
        scene.audioManager.soundAssets = new() { new() { name = "bgm", length = 90f }, new() { name = "door", length = 0.5f } };

        var ui = new GameObject("UI");
        scene.nameText = new GameObject("Name").AddComponent<TMP_Text>();
        scene.chatText = new GameObject("Chat").AddComponent<TMP_Text>();
        var listener = ui.AddComponent<CharacterNameListener>();
        listener.nameText = scene.nameText;
        listener.chatText = scene.chatText;

        scene.options = new GameObject("Options").transform;
        scene.cover = new GameObject("Cover").AddComponent<Image>();
        scene.cover.color = new(0f, 0f, 0f, 0f);
        var coverController = ui.AddComponent<ChoiceCoverController>();
        coverController.choiceTransform = scene.options;
        coverController.choiceCover = scene.cover;

        scene.runner = ui.AddComponent<DialogueRunner>();
        scene.runner.yarnScript = story;
        scene.runner.nameText = scene.nameText;
        scene.runner.lineText = scene.chatText;
        scene.runner.optionsContainer = scene.options;
        var commands = ui.AddComponent<YarnFuncExtension>();
        commands.dialogueRunner = scene.runner;
        commands.simpleAudioManager = scene.audioManager;
        commands.characterNameListener = listener;
        var start = ui.AddComponent<GameStartController>();
        start.dialogueRunner = scene.runner;
        start.startNodeName = "Start";
        return scene;
    }

    public void Run(float seconds)
    {
        // The frame count is seconds × 60, rounded: 1f gives 60 steps of 1/60 s, 0.1f gives 6, 1f
        // / 60 gives 1, and 0 gives none. The loop stops early once quitting is set.
        for (var i = 0; i < MathF.Round(seconds * 60) && !Engine.quitting; i++) Engine.Step(1f / 60f);
    }

    public string Screen()
    {
        var screen = new StringBuilder($"{nameText.text}: {chatText.text}\n");
        foreach (Transform option in options) screen.Append($"  {option.GetSiblingIndex() + 1}. {option.GetComponent<TMP_Text>().text}\n");
        screen.Append($"cover alpha {cover.color.a:0.00}\n");
        foreach (Transform portrait in stage.transform)
        {
            var character = portrait.GetComponent<Character>();
            var position = ((RectTransform)portrait).anchoredPosition;
            // Only a y Euler angle of exactly 180 reads as right; any other value, including -180,
            // prints left.
            var facing = portrait.rotation.eulerAngles.y == 180f ? "right" : "left";
            screen.Append($"{character.characterName} slot {character.nowPos} at ({position.x:0}, {position.y:0}) facing {facing} " +
                $"sprite {portrait.GetComponent<Image>().sprite.name} order {portrait.GetSiblingIndex()}\n");
        }
        // Only sources still flagged as playing are listed, in the order they were added.
        foreach (var source in audioManager.gameObject.GetComponents<AudioSource>().Where(s => s.isPlaying))
            screen.Append($"sound {source.clip.name} volume {source.volume:0.00}{(source.loop ? " loop" : "")}\n");
        return screen.Append('\n').ToString();
    }
}
