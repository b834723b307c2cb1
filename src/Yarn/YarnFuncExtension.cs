/*
 * Registers Yarn dialogue commands so that script lines such as <<CharacterPosition name 3>> reach
 * the audio manager, the name listener and Character instances. The handlers are added in Awake
 * and look up characters by name each time a command runs, so characters must have run their own
 * Awake first.
 */
using UnityEngine;
using Yarn.Unity;

namespace Yarn
{
    public class YarnFuncExtension: MonoBehaviour
    {
        // 要分配的DialogueRunner
        public DialogueRunner dialogueRunner;
        // 要分配的管理器
        public SimpleAudioManager simpleAudioManager;
        public CharacterNameListener characterNameListener;
        
        // 脚本绑定
        private void Awake()
        {
            // Maps a displayed speaker name to a character name, which CharacterNameListener uses
            // to pick who bounces.
            dialogueRunner.AddCommandHandler<string, string>("AddTranslate", AddTranslate);
            dialogueRunner.AddCommandHandler<string, string>("CharacterSprite", SwitchCharacterSprite);
            // The position argument 1 to 6 places the character on stage; any other number sends
            // it off stage.
            dialogueRunner.AddCommandHandler<string, int>("CharacterPosition", CharacterStagePosition);
            dialogueRunner.AddCommandHandler<string, bool>("PlaySound", PlaySound);
            dialogueRunner.AddCommandHandler<string>("StopPlaySound", StopPlaySound);
            dialogueRunner.AddCommandHandler("StopPlayAllSound", StopPlayAllSound);
            dialogueRunner.AddCommandHandler("Quit", Quit);
        }
        
        private void AddTranslate(string word, string translation)
        {
            characterNameListener.AddTranslateRule(word, translation);
        }
        
        private void SwitchCharacterSprite(string characterName, string spriteName)
        {
            // An unknown character name throws from GetCharacter, and the command fails.
            Character.GetCharacter(characterName).SwitchSprite(spriteName);
        }
        
        private void CharacterStagePosition(string characterName, int position)
        {
            // A target slot already held by an on-stage character is only logged and ignored.
            Character.GetCharacter(characterName).EditPosition(position);
        }
        
        // 传递command参数到脚本脚本管理器对象
        private void PlaySound(string soundName, bool cycle = true)
        {
            simpleAudioManager.PlaySound(soundName, cycle);
        }

        private void StopPlaySound(string soundName)
        {
            simpleAudioManager.StopPlaySound(soundName);
        }

        private void StopPlayAllSound()
        {
            simpleAudioManager.StopPlayAllSound();
        }
        
        // 退出游戏（游戏内不会执行该方法）
        private void Quit()
        {
            // Application.Quit is ignored when the game is running in the Unity Editor.
            Application.Quit();
        }
    }
}
