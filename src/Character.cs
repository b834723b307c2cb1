/*
 * Shows one character portrait on a six-slot stage, swaps its sprite, turns it to face the right
 * way and animates it in, out and in place with tweens. Awake registers the instance in a static
 * dictionary under characterName, and GetCharacter reads from it. SortingController must be set
 * before EditPosition runs, because EditPosition reads its children and asks it to re-sort.
 * EditPosition chooses between exit, entrance, or exit then entrance, based on whether the current
 * slot and the target slot are on stage. Every animation tweens the anchored position of
 * _rectTransform and first completes any tweens still running on it.
 */
using System.Collections.Generic;
using System.Linq;
using PrimeTween;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 本脚本用于控制游戏内角色立绘的所有相关功能，包括显示/隐藏、切换表情、跳动动画、左右翻转等
/// </summary>
public class Character : MonoBehaviour
{
    // 角色名字，用于通过Character.GetCharacter静态方法获取角色实例
    public string characterName;
    // 当前角色所在舞台位置，1到6为舞台内位置（1到3在左侧，4到6在右侧），其余为舞台外
    public int nowPos; 
    // 所属的排序控制器，用于角色在屏幕上实时排序
    [System.NonSerialized] public SortingController SortingController;
    
    // 角色立绘Image组件
    private Image _image;
    // 角色立绘RectTransform组件
    public RectTransform _rectTransform;
    
    // 角色当前所有可用表情名称
    public List<string> spriteNames;
    // 对应上面表情的图片资产列表
    public List<Sprite> initSprites;  
    
    // 舞台位置坐标
    public const float DefaultInY = -80f;
    /// <summary>
    /// Off-screen y below the stage: exits tween to this height and entrances start from it,
    /// keeping the slot's x.
    /// </summary>
    private const float DefaultOutY = -1100f;
    /// <summary>
    /// Left slots 3, 2 and 1 use these x values, and right slots 4, 5 and 6 use their negations, so
    /// slot 4 sits at 200 and slot 6 at 700.
    /// </summary>
    private const float DefaultX3 = -200f;
    private const float DefaultX2 = -450f;
    private const float DefaultX1 = -700f;
    
    // 进出场动画参数
    public float defaultAnimDuration = 0.45f; // 默认动画时长（秒）
    public Ease defaultEase = Ease.InOutBounce;       // 默认动画插值类型
    
    // 跳动动画相关变量
    private int jumpCount = 0; // 跳动次数统计
    /// <summary>
    /// Set by AnimTalkJump and cleared only in its tween's completion callback.
    /// </summary>
    private bool isJumping;     // 当前是否正在跳动（防跳动叠加）

    
    // 根据角色名字获取对应角色对象的静态方法
    private static readonly Dictionary<string, Character> Characters = new();
    /// <summary>
    /// Throws KeyNotFoundException when no character with that name has run Awake yet.
    /// </summary>
    public static Character GetCharacter(string name)
    {
        return Characters[name];
    }
    
    // 初始化
    private void Awake()
    {
        // 静态维护角色名字-角色对象集合
        // A character with the same characterName replaces the earlier entry, such as one destroyed
        // when the scene was loaded again.
        Characters[characterName] = this;
        
        // 获取立绘对应组件
        _rectTransform = (RectTransform)transform;
        // SwitchSprite assigns sprites to this Image.
        _image = GetComponent<Image>();
    }
    
    // 角色左右翻转
    public void Flip(bool isLeft)
    {
        // isLeft = true左方，否则右方，实现是绕Y轴旋转
        _rectTransform.rotation = Quaternion.Euler(0, isLeft ? 180 : 0, 0);
    }
    
    // 表情切换调控方法，由脚本调用
    public void SwitchSprite(string spriteName)
    {
        // spriteNames and initSprites are paired by index, and each name is prefixed with
        // characterName, so character "A" with sprite "smile" matches the argument "A_smile"; when
        // nothing matches the sprite stays as it was, and when names repeat the last match wins.
        for (var i = 0; i < spriteNames.Count; i++)
        {
            // argName格式：角色名_表情名，由脚本输入
            if (characterName + '_' + spriteNames[i] == spriteName)
            {
                // 切换表情图片
                _image.sprite = initSprites[i];
            }
        }
    }
    
    // 平面位置调控方法，由脚本调用
    public void EditPosition(int newPos)
    {
        // 请求违规处理
        if (SortingController.children.Where(character => character.nowPos == newPos && character.CharacterIsInStage()).Any())
        {
            // Reached when an on-stage character, possibly this one, already holds newPos, so
            // moving to your own slot does nothing; an off-stage target never reaches here because
            // the holder must be on stage.
            Debug.Log($"目标已有位置，请求方:{characterName},目标位置：{newPos},目标对象:{SortingController.children.Where(character => character.nowPos == newPos && character.CharacterIsInStage()).First().characterName}");
            return;
        }
        
        // 舞台内外，目标位置都可变更
        if (CharacterIsInStage())
        {
            // On stage to on stage: AnimLeavingAndEntrance updates nowPos itself.
            if (ValueIsInStage(newPos))
            {
                AnimLeavingAndEntrance(newPos);
            }
            else
            {
                // AnimLeaving reads nowPos for the exit x, so it must run before nowPos is
                // cleared.
                AnimLeaving();
                nowPos = -1;
                SortingController.RefreshSort();
            }
        }
        else
        {
            // When both the current and the target slot are off stage, nothing happens.
            if (ValueIsInStage(newPos))
            {
                nowPos = newPos;
                SortingController.RefreshSort();
                // Slots 1 to 3 count as left, and Flip rotates the portrait 180 degrees about Y
                // for them.
                Flip(ValueIsLeft(nowPos));
                AnimEntrance(newPos);
            }
        }
    }
    
    // 跳动动画调控方法,会与其他跳动动画中断，设置原因是聊天界面抖动与舞台动画冲突时无法还原
    public void AnimTalkJump()
    {
        // 防跳动叠加
        if (isJumping) return;
        
        // 标记开始跳动
        isJumping = true;
        // The bounce is based on the slot position, not the current anchored position; an
        // off-stage nowPos gives x = -10000.
        Vector2 position = GetTargetPosition(nowPos);
        Vector2 upPosition = position + new Vector2(0, 40);
        
        // 强制中断所有当前动画
        Tween.CompleteAll(_rectTransform);
        
        // 创建位置循环动画（上移→回到原位）
        // 0.2s per cycle over 4 cycles in Rewind mode gives two up-and-down bounces lasting 0.8s
        // in total.
        var t = Tween.UIAnchoredPosition(
            _rectTransform, 
            position, 
            upPosition,
            0.2f,
            Ease.InOutCubic,
            cycles: 4,
            cycleMode: CycleMode.Rewind
        );
        
        // 动画结束后恢复可中断状态
        t.OnComplete<Character>(this, target =>
        {
            // Clears the flag so the next AnimTalkJump can run.
            target.isJumping = false;
        });
    }
    
    public bool CharacterIsInStage()
    {
        return ValueIsInStage(nowPos);
    }

    public bool ValueIsInStage(int value)
    {
        // Only 1 to 6 are on stage; 0, negatives such as -1 and 7 upward are off stage.
        return value is >= 1 and <= 6;
    }

    public bool ValueIsLeft(int value)
    {
        // Any value up to 3, including 0 and negatives, counts as left; callers pass only on-stage
        // slots here.
        return value <= 3;
    }
    
    /// <summary>
    /// Example: slot 2 gives (-450, -80), slot 5 gives (450, -80), and any other value gives
    /// (-10000, -80).
    /// </summary>
    private static Vector2 GetTargetPosition(int value)
    {
        float xPos;
        switch (value)
        {
            case 1:
                xPos = DefaultX1;
                break;
            case 2:
                xPos = DefaultX2;
                break;
            case 3:
                xPos = DefaultX3;
                break;
            case 4:
                xPos = -DefaultX3;
                break;
            case 5:
                xPos = -DefaultX2;
                break;
            case 6:
                xPos = -DefaultX1;
                break;
            default:
                xPos = -10000; // 超出屏幕
                break;
        }
        
        return new Vector2(xPos, DefaultInY);
    }
    
    private void AnimEntrance(int pos)
    {
        Tween.CompleteAll(_rectTransform);
        
        Vector2 endPos = GetTargetPosition(pos);
        // Starting straight below the target makes the entrance a purely vertical rise.
        Vector2 startPos = new Vector2(endPos.x, DefaultOutY);
        
        Tween.UIAnchoredPosition(_rectTransform, startPos, endPos, defaultAnimDuration, defaultEase);
    }
    
    private void AnimLeaving()
    {
        Tween.CompleteAll(_rectTransform);
        
        // Uses the current nowPos, so callers change nowPos only after calling this.
        Vector2 endPos = GetTargetPosition(nowPos);
        endPos.y = DefaultOutY;
        
        // No start value is given, so the exit begins from wherever the portrait currently is.
        Tween.UIAnchoredPosition(_rectTransform, endPos, defaultAnimDuration, defaultEase);
    }
    
    private void AnimLeavingAndEntrance(int pos)
    {
        var sequence = Sequence.Create();

        // The exit target is computed from the old slot before nowPos is overwritten below.
        Vector2 leavingEndPos = GetTargetPosition(nowPos);
        leavingEndPos.y = DefaultOutY;
        
        // nowPos changes at once, so occupancy checks in EditPosition see the new slot while the
        // animation runs.
        nowPos = pos;
        
        Tween.CompleteAll(_rectTransform);
        sequence.Chain(Tween.UIAnchoredPosition(_rectTransform, leavingEndPos, defaultAnimDuration, defaultEase));
        
        // Re-sorting and flipping wait until the portrait is below the screen, so neither change
        // can be seen.
        sequence.ChainCallback(() =>
        {
            SortingController.RefreshSort();
            Flip(ValueIsLeft(nowPos));
        });
        
        Vector2 entranceEndPos = GetTargetPosition(pos);
        Vector2 entranceStartPos = new Vector2(entranceEndPos.x, DefaultOutY);
        // Chained after the callback, so the entrance rises into the new slot with the new facing.
        sequence.Chain(Tween.UIAnchoredPosition(_rectTransform, entranceStartPos, entranceEndPos, defaultAnimDuration, defaultEase));
    }
}
