/*
 * Starts the dialogue at the configured node when the scene starts.
 */
using UnityEngine;
using Yarn.Unity;

public class GameStartController : MonoBehaviour
{
    public DialogueRunner dialogueRunner;
    public string startNodeName;

    void Start()
    {
        // 脚本开始
        dialogueRunner.StartDialogue(startNodeName);
    }
}
