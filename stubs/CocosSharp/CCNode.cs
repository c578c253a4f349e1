// Stands in for CocosSharp's CCNode: the scene graph node, without drawing. It keeps its children
// (in z-order, then order of arrival), transform, colour and visibility; its scheduled callbacks and
// running actions advance on each frame of the running scene while the node is in that scene; its
// touch listeners take touches while it is in the running scene (see CCGameView).
using System;
using System.Collections.Generic;
using System.Globalization;

namespace CocosSharp
{
    public class CCNode : IDisposable
    {
        // Guards the timers, actions and listeners of every node and the list of nodes that have
        // timers or actions: the game changes nodes from thread pool work too.
        internal static readonly object SyncRoot = new object();
        // Nodes with timers or actions, in the order they first got one.
        static readonly List<CCNode> scheduledNodes = new List<CCNode>();
        static int globalOrderOfArrival;

        int zOrder;
        int orderOfArrival;
        bool visible = true;
        CCPoint position;
        CCPoint anchorPoint;
        CCSize contentSize;
        float scaleX = 1;
        float scaleY = 1;
        float rotation;
        CCColor3B color = CCColor3B.White;
        byte opacity = 255;

        List<Action<float>> timers;
        List<CCActionState> actions;
        bool inScheduledNodes;
        internal List<CCEventListener> Listeners;

        public CCNode()
        {
            // CocosSharp's CCNode.TagInvalid.
            Tag = -1;
        }

        public CCRawList<CCNode> Children { get; protected set; }

        public CCNode Parent { get; private set; }

        public int Tag { get; set; }

        public string Name { get; set; }

        public int ChildrenCount
        {
            get { return Children == null ? 0 : Children.Count; }
        }

        public int ZOrder
        {
            get { return zOrder; }
            set
            {
                if (zOrder == value)
                    return;
                if (Parent != null && Parent.Children != null && Parent.Children.Remove(this))
                {
                    zOrder = value;
                    orderOfArrival = ++globalOrderOfArrival;
                    Parent.InsertChild(this);
                }
                else
                    zOrder = value;
            }
        }

        public virtual bool Visible
        {
            get { return visible; }
            set { visible = value; }
        }

        public virtual CCPoint Position
        {
            get { return position; }
            set { position = value; }
        }

        public virtual float PositionX
        {
            get { return position.X; }
            set { position.X = value; }
        }

        public virtual float PositionY
        {
            get { return position.Y; }
            set { position.Y = value; }
        }

        public virtual CCPoint AnchorPoint
        {
            get { return anchorPoint; }
            set { anchorPoint = value; }
        }

        public virtual CCSize ContentSize
        {
            get { return contentSize; }
            set { contentSize = value; }
        }

        public virtual float Scale
        {
            set
            {
                ScaleX = value;
                ScaleY = value;
            }
        }

        public virtual float ScaleX
        {
            get { return scaleX; }
            set { scaleX = value; }
        }

        public virtual float ScaleY
        {
            get { return scaleY; }
            set { scaleY = value; }
        }

        // Kept only: boxes and touches here follow position and scale, not rotation.
        public virtual float Rotation
        {
            set { rotation = value; }
        }

        public virtual CCColor3B Color
        {
            get { return color; }
            set { color = value; }
        }

        public virtual byte Opacity
        {
            get { return opacity; }
            set { opacity = value; }
        }

        public virtual CCCamera Camera
        {
            get { return Layer != null ? Layer.Camera : null; }
            set
            {
                if (Layer != null)
                    Layer.Camera = value;
            }
        }

        /// <summary>The position in the world of the node's layer, through the parents' transforms.</summary>
        public virtual CCPoint PositionWorldspace
        {
            get { return Parent == null ? Position : Parent.ConvertToWorldspace(Position); }
        }

        /// <summary>The node's content box, placed by its anchor, position and scale and those of its parents.</summary>
        public CCRect BoundingBoxTransformedToWorld
        {
            get { return WorldRect(new CCRect(0, 0, ContentSize.Width, ContentSize.Height)); }
        }

        public int NumberOfRunningActions
        {
            get
            {
                lock (SyncRoot)
                    return actions == null ? 0 : actions.Count;
            }
        }

        // The nearest layer above the node, or the node itself if it is one.
        internal CCLayer Layer
        {
            get
            {
                for (CCNode node = this; node != null; node = node.Parent)
                    if (node is CCLayer layer)
                        return layer;
                return null;
            }
        }

        // The scene at the root of the node's tree, if the root is a scene.
        internal CCScene Scene
        {
            get
            {
                CCNode node = this;
                while (node.Parent != null)
                    node = node.Parent;
                return node as CCScene;
            }
        }

        #region Children

        public void AddChild(CCNode child)
        {
            AddChild(child, child.ZOrder, child.Tag);
        }

        public void AddChild(CCNode child, int zOrder)
        {
            AddChild(child, zOrder, child.Tag);
        }

        public virtual void AddChild(CCNode child, int zOrder, int tag)
        {
            if (Children == null)
                Children = new CCRawList<CCNode>();
            child.zOrder = zOrder;
            child.Tag = tag;
            child.orderOfArrival = ++globalOrderOfArrival;
            InsertChild(child);
            child.Parent = this;
            if (Scene != null)
                child.NotifyAddedToScene();
        }

        // Children stay sorted by z-order, then order of arrival.
        void InsertChild(CCNode child)
        {
            int index = Children.Count;
            while (index > 0 && Children[index - 1].zOrder > child.zOrder)
                index--;
            Children.Insert(index, child);
        }

        public virtual void RemoveChild(CCNode child, bool cleanup = true)
        {
            if (child == null || Children == null || !Children.Remove(child))
                return;
            if (cleanup)
                child.Cleanup();
            child.Parent = null;
        }

        public virtual void RemoveAllChildren(bool cleanup = true)
        {
            if (Children == null)
                return;
            for (int i = 0; i < Children.Count; i++)
            {
                CCNode child = Children[i];
                if (cleanup)
                    child.Cleanup();
                child.Parent = null;
            }
            Children.Count = 0;
        }

        public void RemoveFromParent(bool cleanup = true)
        {
            if (Parent != null)
                Parent.RemoveChild(this, cleanup);
        }

        void NotifyAddedToScene()
        {
            AddedToScene();
            if (Children != null)
                for (int i = 0; i < Children.Count; i++)
                    Children[i].NotifyAddedToScene();
        }

        /// <summary>Called when the node comes into a scene's tree.</summary>
        internal virtual void AddedToScene()
        {
        }

        #endregion

        #region Scheduling and actions

        public void Schedule(Action<float> selector)
        {
            lock (SyncRoot)
            {
                if (timers == null)
                    timers = new List<Action<float>>();
                if (!timers.Contains(selector))
                    timers.Add(selector);
                EnterScheduledNodes();
            }
        }

        public void UnscheduleAll()
        {
            lock (SyncRoot)
                timers = null;
        }

        public CCActionState RunAction(CCAction action)
        {
            CCActionState state = action.StartAction(this);
            lock (SyncRoot)
            {
                if (actions == null)
                    actions = new List<CCActionState>();
                actions.Add(state);
                EnterScheduledNodes();
            }
            return state;
        }

        internal void StopAllActions()
        {
            lock (SyncRoot)
                actions = null;
        }

        void EnterScheduledNodes()
        {
            if (!inScheduledNodes)
            {
                inScheduledNodes = true;
                scheduledNodes.Add(this);
            }
        }

        /// <summary>
        /// One frame of the scheduler for the nodes in the given scene: first the running actions
        /// advance, then the scheduled callbacks run, each with the frame's time.
        /// </summary>
        internal static void UpdateScene(CCScene scene, float dt)
        {
            CCNode[] nodes;
            lock (SyncRoot)
            {
                scheduledNodes.RemoveAll(node =>
                {
                    bool idle = (node.timers == null || node.timers.Count == 0) && (node.actions == null || node.actions.Count == 0);
                    if (idle)
                        node.inScheduledNodes = false;
                    return idle;
                });
                nodes = scheduledNodes.ToArray();
            }

            foreach (CCNode node in nodes)
            {
                CCActionState[] states;
                lock (SyncRoot)
                    states = node.actions == null ? null : node.actions.ToArray();
                if (states == null || node.Scene != scene)
                    continue;
                foreach (CCActionState state in states)
                {
                    lock (SyncRoot)
                        if (node.actions == null || !node.actions.Contains(state))
                            continue;
                    state.Step(dt);
                    if (state.IsDone)
                        lock (SyncRoot)
                            if (node.actions != null)
                                node.actions.Remove(state);
                }
            }

            foreach (CCNode node in nodes)
            {
                Action<float>[] selectors;
                lock (SyncRoot)
                    selectors = node.timers == null ? null : node.timers.ToArray();
                if (selectors == null || node.Scene != scene)
                    continue;
                foreach (Action<float> selector in selectors)
                {
                    lock (SyncRoot)
                        if (node.timers == null || !node.timers.Contains(selector))
                            continue;
                    selector(dt);
                }
            }
        }

        #endregion

        #region Event listeners

        public void AddEventListener(CCEventListener listener, CCNode node = null)
        {
            CCNode target = node ?? this;
            lock (SyncRoot)
            {
                if (target.Listeners == null)
                    target.Listeners = new List<CCEventListener>();
                target.Listeners.Add(listener);
                listener.Node = target;
            }
        }

        public void RemoveEventListener(CCEventListener listener)
        {
            lock (SyncRoot)
            {
                if (listener.Node != null && listener.Node.Listeners != null)
                    listener.Node.Listeners.Remove(listener);
                listener.Node = null;
            }
        }

        #endregion

        #region Cleanup

        /// <summary>Stops the node's actions, callbacks and listeners, and those of its children.</summary>
        public virtual void Cleanup()
        {
            StopAllActions();
            UnscheduleAll();
            lock (SyncRoot)
            {
                if (Listeners != null)
                    foreach (CCEventListener listener in Listeners)
                        listener.Node = null;
                Listeners = null;
            }
            if (Children != null)
                for (int i = 0; i < Children.Count; i++)
                    Children[i].Cleanup();
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>Detaches the node from its parent and stops it.</summary>
        protected virtual void Dispose(bool disposing)
        {
            if (Parent != null)
                Parent.RemoveChild(this, false);
            Parent = null;
            Cleanup();
        }

        #endregion

        #region Transforms and description

        // Maps a point of the node's content space to the world of its layer: each node places its
        // content at Position minus the scaled anchor point, scaled by ScaleX/ScaleY.
        internal CCPoint ConvertToWorldspace(CCPoint point)
        {
            for (CCNode node = this; node != null; node = node.Parent)
            {
                CCSize size = node.ContentSize;
                CCPoint anchor = node.AnchorPoint;
                point = new CCPoint(
                    node.PositionX + node.ScaleX * (point.X - anchor.X * size.Width),
                    node.PositionY + node.ScaleY * (point.Y - anchor.Y * size.Height));
            }
            return point;
        }

        /// <summary>A rectangle of the node's content space, in the world of its layer.</summary>
        internal CCRect WorldRect(CCRect rect)
        {
            CCPoint a = ConvertToWorldspace(rect.Origin);
            CCPoint b = ConvertToWorldspace(new CCPoint(rect.Origin.X + rect.Size.Width, rect.Origin.Y + rect.Size.Height));
            return new CCRect(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y), Math.Abs(b.X - a.X), Math.Abs(b.Y - a.Y));
        }

        internal static string FormatRect(CCRect rect)
        {
            return string.Format(CultureInfo.InvariantCulture, "({0:0.#}, {1:0.#}, {2:0.#}, {3:0.#})",
                rect.Origin.X, rect.Origin.Y, rect.Size.Width, rect.Size.Height);
        }

        /// <summary>
        /// What the node itself draws, for CCGameView.DescribeScreen: one line (or several, split
        /// by '\n') each ending with a world box made by FormatRect(WorldRect(...)), or null when
        /// the node draws nothing.
        /// </summary>
        internal virtual string Describe()
        {
            return null;
        }

        #endregion
    }
}
