/*
 * Every frame, checks whether the chat text has changed. When it has, it maps the displayed
 * speaker name through the translation table and, if the result is one of the handled character
 * names, makes that character bounce. Yarn commands fill the table through AddTranslateRule.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;

public class CharacterNameListener : MonoBehaviour
{
    [FormerlySerializedAs("text")] public TMP_Text nameText;
    public TMP_Text chatText;
    public string nowCharacterName;
    public string nowChatText;
    private readonly Dictionary<string, string> _translateDict = new();
    
    private void Update()
    {
        // 聊天框文字更新时，控制说话角色跳动动画
        var chatTextValue = chatText.text;
        // nowChatText holds the last line that produced a bounce.
        if (nowChatText != chatTextValue)
        {
            // 获取说话者名字
            var presentName = nameText.text;
            
            // 如有翻译，转换为对应的角色名
            if (_translateDict.TryGetValue(presentName, out var value))
            {
                // Only one translation step is applied; a translated name is not looked up again.
                presentName = value;
            }
            
            Character presentCharacter;
            // 名字对角色
            switch (presentName)
            {
                case "林宇航":
                    presentCharacter = Character.GetCharacter("林宇航");
                    break;
                case "林雨琪":
                    presentCharacter = Character.GetCharacter("林雨琪");
                    break;
                case "林书":
                    presentCharacter = Character.GetCharacter("林书");
                    break;
                case "陈启君":
                    presentCharacter = Character.GetCharacter("陈启君");
                    break;
                default:
                    // Unknown speakers return before nowChatText is recorded, so the same text is
                    // checked again on the next frame.
                    return;
            }

            // 角色动画
            presentCharacter.AnimTalkJump();
            // The line is marked as handled even if AnimTalkJump ignored the call because a bounce
            // was already running.
            nowChatText = chatTextValue;
        }
    }

    public void AddTranslateRule(string word, string translate)
    {
        // A later rule for the same word replaces the earlier one.
        _translateDict[word] = translate;
    }
}
