/*
 * Fades the choice cover in while choiceTransform has an active direct child named "Option
 * Item(Clone)", and fades it out otherwise. Update polls every frame, and only a change of state
 * starts a new alpha tween.
 */
using PrimeTween;
using UnityEngine;
using UnityEngine.UI;


public class ChoiceCoverController : MonoBehaviour
{
    public Transform choiceTransform;
    public Image choiceCover;

    /// <summary>
    /// Starts false, so the cover is only tweened once options first appear.
    /// </summary>
    private bool _lastHasActiveOptions;
    private Tween _alphaTween;

    void Update()
    {
        // 检测Option Item(Clone)物体状态变化，遮罩变化
        var hasOptions = CheckForOptions();
        if (hasOptions != _lastHasActiveOptions)
        {
            _lastHasActiveOptions = hasOptions;
            OnStatusChanged(hasOptions);
        }
    }

    bool CheckForOptions()
    {
        // A missing transform counts as having no options, so the cover fades out.
        if (choiceTransform == null) return false;
        
        // 检查直接子节点中是否有激活的选项
        foreach (Transform child in choiceTransform)
        {
            if (child.name == "Option Item(Clone)" && 
                child.gameObject.activeInHierarchy)
            {
                return true;
            }
        }
        return false;
    }
    
    void OnStatusChanged(bool hasOptions)
    {
        var targetAlpha = hasOptions ? 1f : 0f;
        
        // 中断正在进行的动画
        if (_alphaTween.isAlive) _alphaTween.Stop();
        // No start value is given, so a fade that was interrupted continues from the current
        // alpha.
        _alphaTween = Tween.Alpha(
            choiceCover,
            targetAlpha,
            duration: 0.2f
        );
    }

    void OnDestroy()
    {
        _alphaTween.Stop(); // 销毁时停止动画
    }
}
