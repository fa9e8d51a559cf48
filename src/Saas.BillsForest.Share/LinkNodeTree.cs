/*
 * Tree of bill identities whose nodes keep their parent and a child list that starts empty, so
 * AddChild works at once.
 */
using System.Collections.Generic;

namespace Saas.BillsForest.Share
{
    public class LinkNodeTree : LinkNode
    {
        /// <summary>
        /// 添加子节点
        /// </summary>
        /// <param name="node"></param>
        public virtual void AddChild(LinkNodeTree node)
        {
            // Setting Parent before adding keeps both directions of the link in step.
            node.Parent = this;
            Child.Add(node);
        }

        /// <summary>
        /// 父节点
        /// </summary>
        public virtual LinkNodeTree Parent { get; set; }

        /// <summary>
        /// 子节点
        /// </summary>
        public virtual List<LinkNodeTree> Child { get; set; } = new List<LinkNodeTree>();
    }
}
