/*
 * Plays named clips from soundAssets on AudioSource components added to this GameObject, and
 * tracks them in _activeSources so they can be stopped by clip name or all at once. Looping
 * sources remain until they are stopped. One-shot sources are destroyed after the clip's length
 * and removed from the list by a sequence with the same delay.
 */
using System.Collections.Generic;
using System.Linq;
using PrimeTween;
using UnityEngine;
using UnityEngine.Serialization;

// 简易音频管理器
public class SimpleAudioManager : MonoBehaviour
{
    public List<AudioClip> soundAssets = new();
    
    // 存储所有当前播放中的实例
    private readonly List<AudioSource> _activeSources = new();

    // 播放音效的方法
    public void PlaySound(string soundName, bool cycle = true)
    {
        // 在资产中查找对应名称的音频剪辑
        var clipToPlay = soundAssets.Find(s => s.name == soundName);

        // Find returns null when no asset has that name.
        if (clipToPlay == null)
        {
            Debug.LogWarning("未找到音频资产: " + soundName);
            return;
        }

        // 动态创建一个新的 AudioSource 组件
        var source = gameObject.AddComponent<AudioSource>();

        // 配置这个 AudioSource
        source.clip = clipToPlay;
        // Looping is the default, and a looping source stays until StopPlaySound or
        // StopPlayAllSound removes it.
        source.loop = cycle;
        source.playOnAwake = false;

        // 添加到追踪列表
        _activeSources.Add(source);

        // 开始播放
        source.Play();

        // 如果循环播放，不启动定时器
        if (cycle)
        {
            return;
        }
        
        // 音效结束后将自己销毁，使多个不循环音效可以叠加
        // 设置销毁音源的定时器，保证音效播放完整
        var clipLength = clipToPlay.length;
        // Each one-shot sound gets its own source, so overlapping plays of one clip don't cut each
        // other off.
        Destroy(source, clipLength);
        
        // 因为是实际临时播放音效的设定，音效播放结束后不会在 _activeSources 中查找到并停止，因此单独使用约等于实际音效播放结束时间的PT计时并移除
        var endSequence = Sequence.Create();
        // The delay equals the destroy delay, so the list entry goes away at about the same time
        // as the component.
        endSequence = endSequence.ChainDelay(clipLength);
        endSequence.ChainCallback(() => _activeSources.Remove(source));
    }

    // 希望停止播放音效的方法
    public void StopPlaySound(string soundName)
    {
        // 查找所有播放对应音频的音源
        var sourcesToStop = _activeSources
            .Where(s => s != null && s.clip.name == soundName)
            .ToList();

        // One-shot sources that are already destroyed but not yet removed compare equal to null in
        // Unity and are skipped by the filter above.
        foreach (var source in sourcesToStop)
        {
            // 将音效音量缓动到0并销毁音源
            Tween.AudioVolume(source, 0, duration: 0.3f).OnComplete(() =>
            {
                // 停止后销毁源头
                _activeSources.Remove(source);
                Destroy(source);
            });
        }
    }

    // 停止所有音效的方法，主要为保持脚本语义统一
    public void StopPlayAllSound()
    {
        // 销毁所有音效对象，更加响应式的无需管理上面fadeTween的计时器对象
        foreach (var audioSource in _activeSources.Where(audioSource => audioSource != null))
        {
            // The list is cleared right away, so later Remove calls from pending timers or fades
            // find nothing and change nothing.
            Destroy(audioSource);
        }

        // 清理记录List
        _activeSources.Clear();
    }
}
