/*
 * Steps a centered NGUI grid one item forward or back. Each Move finds the currently centered
 * child in a cached list of active children and asks UICenterOnChild to center its neighbour,
 * wrapping at both ends.
 */
using UnityEngine;
using System.Collections.Generic;

public class GridScrollArrow : MonoBehaviour
{
    public UICenterOnChild m_CenterScript;
    public UIGrid m_GridScript;
	public Direction m_Direction = Direction.NEXT;

    /// <summary>
    /// Filled on the first Move that finds it empty and not rebuilt afterwards, so children
    /// activated or deactivated later are not reflected.
    /// </summary>
    private List<Transform> activeChildren = new List<Transform>();
    
	public enum Direction
	{
		PREV,
		NEXT
	}

    public void Move()
    {
        if(m_CenterScript && m_GridScript)
        {
            var center = m_CenterScript.centeredObject ? m_CenterScript.centeredObject.transform : null;

            // These defaults apply when nothing centered is found: next is the first item, and
            // prev is the last index of the full grid list. If that index lies beyond the active
            // list, the bounds check below leaves nothing to move to.
            int nextIndex = 0;
            int prevIndex = m_GridScript.GetChildList().Count - 1;

            if (center || activeChildren.Count == 0)
            {    
                var pos = 0;

                if (activeChildren.Count == 0)
                {
                    var children = m_GridScript.GetChildList();
                    for (int i = 0; i < children.Count; i++)
                    {
                        var child = children[i];
                        if (!child.gameObject.activeInHierarchy)
                            continue;
                        activeChildren.Add(child);
                    }
                }
                
                foreach (var child in activeChildren)
                {
                    if (child == center)
                    {
                         // Wraps at the ends; for example, with 4 active children and the last one
                         // (position 3) centered, next becomes 0 and prev becomes 2.
                         nextIndex = pos + 1;
                        if (nextIndex >= activeChildren.Count) nextIndex = 0;
                         prevIndex = pos - 1;
                        if (prevIndex < 0) prevIndex = activeChildren.Count - 1;
                        break;
                    }
                    pos++;
                }
                
            }

            Transform move = null;
            if (m_Direction == Direction.NEXT)
            {
                if (activeChildren.Count > nextIndex)
                    move = activeChildren[nextIndex];
            }
            else if (prevIndex >= 0 && prevIndex < activeChildren.Count)
            {
                move = activeChildren[prevIndex];
            }

            if (move)
                m_CenterScript.CenterOn(move);
        }            
    }
}
