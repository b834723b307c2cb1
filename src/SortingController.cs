using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SortingController : MonoBehaviour
{
    public List<Character> children = new();
    public int remainingTimes;

    // 绑定Character中对应字段
    private void Awake()
    {
        foreach (var child in children)
        {
            child.SortingController = this;
        }
    }
    
    // 简易的实时排序逻辑
    private void Update()
    {
        // Sorting runs only while RefreshSort requests remain, taking one frame per request.
        if (remainingTimes <= 0) return;
        
        // 介于角色动画优先级更高，因此按序号排列
        children = children
            .Where(c => c != null)
            .OrderBy(c => GetSortWeight(c.nowPos))
            .ToList();
        
        for (var i = 0; i < children.Count; i++)
        {
            // Sibling index sets draw order: later siblings draw on top.
            children[i].transform.SetSiblingIndex(i);
        }

        remainingTimes--;
    }

    // 相当于手写的两段线性映射
    private static int GetSortWeight(int pos)
    {
        // On each side the inner slot (3 or 4) gets the higher weight and draws on top of the outer
        // slots, the left side draws over the right, and off-stage characters draw above all of them.
        return pos switch
        {
            1 => 4,
            2 => 5,
            3 => 6,
            6 => 1,
            5 => 2,
            4 => 3,
            _ => 100 + pos // 舞台外（<1 || >6）则显示在最前端
        };
    }
    
    // 留出公共方法由脚本调用角色动画时使用实时排序功能
    public void RefreshSort()
    {
        remainingTimes++;
    }
}
