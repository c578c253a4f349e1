// Stands in for CocosSharp's CCGameView, the Android view the game draws in. Here it draws nothing:
// it holds the design resolution and the director, and the host (stubs/Host) or a test plays the
// device's part through its public host-facing calls: LayoutView raises ViewCreated, RunFrame runs
// one frame of the running scene, TouchBegan/Moved/Ended bring a finger's touch at a design point
// to the scene's listeners, and DescribeScreen tells what the screen shows.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Android.Views;

namespace CocosSharp
{
    public class CCGameView : View
    {
        // The device's screen in pixels (y down).
        readonly float screenWidth = Display.Width;
        readonly float screenHeight = Display.Height;
        bool created;
        bool touching;
        CCPoint touchOnScreen;

        public CCGameView()
        {
            Director = new CCDirector();
            Stats = new CCStats();
        }

        public CCSizeI DesignResolution { get; set; }

        public CCViewResolutionPolicy ResolutionPolicy { get; set; }

        public CCDirector Director { get; }

        public CCStats Stats { get; }

        public event EventHandler<EventArgs> ViewCreated;

        // The design resolution, or the screen's size while none is set.
        internal CCSize DesignSize
        {
            get
            {
                if (DesignResolution.Width <= 0 || DesignResolution.Height <= 0)
                    return new CCSize(screenWidth, screenHeight);
                return new CCSize(DesignResolution.Width, DesignResolution.Height);
            }
        }

        #region Host-facing calls

        /// <summary>The host lays the view out: the first time, the view's surface exists and ViewCreated is raised.</summary>
        public void LayoutView()
        {
            if (created)
                return;
            created = true;
            if (ViewCreated != null)
                ViewCreated(this, EventArgs.Empty);
        }

        /// <summary>One frame of dt seconds: the running scene's actions advance, then its scheduled callbacks run.</summary>
        public void RunFrame(float dt)
        {
            CCScene scene = Director.RunningScene;
            if (scene != null)
                CCNode.UpdateScene(scene, dt);
        }

        /// <summary>A finger touches the screen at design point (x, y): 600x360, origin bottom left.</summary>
        public void TouchBegan(float x, float y)
        {
            touchOnScreen = DesignToScreen(new CCPoint(x, y));
            touching = true;
            Dispatch(TouchPhase.Began, touchOnScreen, touchOnScreen);
        }

        /// <summary>The finger moves to design point (x, y).</summary>
        public void TouchMoved(float x, float y)
        {
            CCPoint previous = touching ? touchOnScreen : DesignToScreen(new CCPoint(x, y));
            touchOnScreen = DesignToScreen(new CCPoint(x, y));
            touching = true;
            Dispatch(TouchPhase.Moved, touchOnScreen, previous);
        }

        /// <summary>The finger leaves the screen at design point (x, y).</summary>
        public void TouchEnded(float x, float y)
        {
            CCPoint previous = touching ? touchOnScreen : DesignToScreen(new CCPoint(x, y));
            touchOnScreen = DesignToScreen(new CCPoint(x, y));
            touching = false;
            Dispatch(TouchPhase.Ended, touchOnScreen, previous);
        }

        /// <summary>
        /// What the screen shows, bottom first and topmost last: for each visible layer the part of
        /// its world that its camera shows, then each visible label, sprite, drawing and button
        /// (a node with a touch listener, or a menu item) in it, with its box in the layer's world.
        /// Things wholly outside the camera's view are left out.
        /// </summary>
        public string DescribeScreen()
        {
            var text = new StringBuilder();
            CCScene scene = Director.RunningScene;
            if (scene != null)
                DescribeNode(scene, new CCRect(0, 0, DesignSize.Width, DesignSize.Height), text);
            return text.ToString().TrimEnd('\n');
        }

        #endregion

        #region Screen and design space

        // ShowAll: the design area, scaled evenly to fit the screen and centred on it.
        float FitScale
        {
            get { return Math.Min(screenWidth / DesignSize.Width, screenHeight / DesignSize.Height); }
        }

        CCPoint DesignToScreen(CCPoint design)
        {
            float scale = FitScale;
            float offsetX = (screenWidth - DesignSize.Width * scale) / 2;
            float offsetY = (screenHeight - DesignSize.Height * scale) / 2;
            return new CCPoint(offsetX + design.X * scale, screenHeight - offsetY - design.Y * scale);
        }

        CCPoint ScreenToDesign(CCPoint screen)
        {
            float scale = FitScale;
            float offsetX = (screenWidth - DesignSize.Width * scale) / 2;
            float offsetY = (screenHeight - DesignSize.Height * scale) / 2;
            return new CCPoint((screen.X - offsetX) / scale, (screenHeight - screen.Y - offsetY) / scale);
        }

        // The world point of the node's layer under a screen point, through the layer's camera.
        CCPoint ScreenToWorld(CCNode node, CCPoint screen)
        {
            CCPoint design = ScreenToDesign(screen);
            CCLayer layer = node.Layer;
            CCCamera camera = layer != null ? layer.Camera : null;
            return camera != null ? camera.DesignToWorld(design) : design;
        }

        #endregion

        #region Touch dispatch

        enum TouchPhase
        {
            Began,
            Moved,
            Ended
        }

        // The touch as the listener's node sees it.
        CCTouch MakeTouch(CCNode node, CCPoint screen, CCPoint previousScreen)
        {
            return new CCTouch(screen, previousScreen, point => ScreenToWorld(node, point));
        }

        // One-by-one listeners are served first, topmost first; a swallowing one that claimed the
        // touch keeps it from the rest. Then every all-at-once listener gets it, topmost first.
        void Dispatch(TouchPhase phase, CCPoint screen, CCPoint previousScreen)
        {
            CCScene scene = Director.RunningScene;
            if (scene == null)
                return;
            var listeners = new List<CCEventListener>();
            CollectListeners(scene, listeners);
            listeners.Reverse();
            // A node added to a second parent without leaving the first (the game's cursor) is
            // met twice; the engine's dispatcher still holds each listener once, at its topmost place.
            listeners = listeners.Distinct().ToList();
            var touchEvent = new CCEvent();

            bool swallowed = false;
            foreach (CCEventListener listener in listeners)
            {
                var oneByOne = listener as CCEventListenerTouchOneByOne;
                if (oneByOne == null)
                    continue;
                if (phase == TouchPhase.Began)
                    oneByOne.Claimed = false;
                CCNode node = oneByOne.Node;
                if (node == null)
                    continue;
                bool handled;
                if (phase == TouchPhase.Began)
                {
                    oneByOne.Claimed = oneByOne.OnTouchBegan != null && oneByOne.OnTouchBegan(MakeTouch(node, screen, previousScreen), touchEvent);
                    handled = oneByOne.Claimed;
                }
                else
                {
                    handled = oneByOne.Claimed;
                    if (handled)
                    {
                        Action<CCTouch, CCEvent> handler = phase == TouchPhase.Moved ? oneByOne.OnTouchMoved : oneByOne.OnTouchEnded;
                        if (phase == TouchPhase.Ended)
                            oneByOne.Claimed = false;
                        if (handler != null)
                            handler(MakeTouch(node, screen, previousScreen), touchEvent);
                    }
                }
                if (handled && oneByOne.IsSwallowTouches)
                {
                    swallowed = true;
                    break;
                }
            }
            if (swallowed)
                return;

            foreach (CCEventListener listener in listeners)
            {
                var allAtOnce = listener as CCEventListenerTouchAllAtOnce;
                CCNode node = listener.Node;
                if (allAtOnce == null || node == null)
                    continue;
                Action<List<CCTouch>, CCEvent> handler = phase == TouchPhase.Began ? allAtOnce.OnTouchesBegan
                    : phase == TouchPhase.Moved ? allAtOnce.OnTouchesMoved : allAtOnce.OnTouchesEnded;
                if (handler != null)
                    handler(new List<CCTouch> { MakeTouch(node, screen, previousScreen) }, touchEvent);
            }
        }

        // The listeners of the node's tree in drawing order (children below zero, the node, the
        // other children), those of one node in reverse order of adding, so that reversed the list
        // is topmost first with a node's listeners in the order they were added. Visibility does
        // not matter: hidden nodes take touches too.
        static void CollectListeners(CCNode node, List<CCEventListener> listeners)
        {
            InDrawingOrder(node, () =>
            {
                lock (CCNode.SyncRoot)
                    if (node.Listeners != null)
                        for (int j = node.Listeners.Count - 1; j >= 0; j--)
                            listeners.Add(node.Listeners[j]);
            }, child => CollectListeners(child, listeners));
        }

        // Visits the node's children below zero, then the node itself, then its other children:
        // the order in which the tree is drawn.
        static void InDrawingOrder(CCNode node, Action self, Action<CCNode> visit)
        {
            CCRawList<CCNode> children = node.Children;
            int count = children == null ? 0 : children.Count;
            int i = 0;
            for (; i < count; i++)
            {
                CCNode child = children.ElementAtOrDefault(i);
                if (child == null || child.ZOrder >= 0)
                    break;
                visit(child);
            }
            self();
            for (; i < count; i++)
            {
                CCNode child = children.ElementAtOrDefault(i);
                if (child != null)
                    visit(child);
            }
        }

        #endregion

        #region Screen description

        void DescribeNode(CCNode node, CCRect view, StringBuilder text)
        {
            if (!node.Visible)
                return;
            int headerStart = text.Length;
            bool isLayer = node is CCLayer;
            if (isLayer)
            {
                CCCamera camera = node.Camera;
                if (camera != null)
                    view = camera.VisibleWorldRect;
                text.Append("layer showing ").Append(CCNode.FormatRect(view)).Append('\n');
            }
            int bodyStart = text.Length;

            InDrawingOrder(node, () =>
            {
                CCRect box = node.BoundingBoxTransformedToWorld;
                if (IsEmpty(box) || box.IntersectsRect(view))
                {
                    string own = node.Describe();
                    if (own != null)
                        text.Append(own).Append('\n');
                }
                if (IsButton(node))
                {
                    CCRect buttonBox = ButtonBox(node);
                    if (IsEmpty(buttonBox) || buttonBox.IntersectsRect(view))
                        text.Append("button ").Append(CCNode.FormatRect(buttonBox)).Append('\n');
                }
            }, child => DescribeNode(child, view, text));

            // A layer that shows nothing is left out.
            if (isLayer && text.Length == bodyStart)
                text.Length = headerStart;
        }

        static bool IsButton(CCNode node)
        {
            if (node is CCMenuItem)
                return true;
            lock (CCNode.SyncRoot)
                if (node.Listeners != null)
                    foreach (CCEventListener listener in node.Listeners)
                        if (listener is CCEventListenerTouchAllAtOnce)
                            return true;
            return false;
        }

        static bool IsEmpty(CCRect rect)
        {
            return rect.Size.Width <= 0 && rect.Size.Height <= 0;
        }

        // A menu item's hit box; a node's own box; or else the union of what its visible
        // descendants cover (a button node is often an empty node holding a drawing and a label).
        static CCRect ButtonBox(CCNode node)
        {
            if (node is CCMenuItem item)
                return item.HitBox;
            CCRect box = node.BoundingBoxTransformedToWorld;
            if (!IsEmpty(box))
                return box;
            CCRect? union = null;
            UniteDescendants(node, ref union);
            if (union != null)
                return union.Value;
            CCPoint position = node.PositionWorldspace;
            return new CCRect(position.X, position.Y, 0, 0);
        }

        static void UniteDescendants(CCNode node, ref CCRect? union)
        {
            CCRawList<CCNode> children = node.Children;
            int count = children == null ? 0 : children.Count;
            for (int i = 0; i < count; i++)
            {
                CCNode child = children.ElementAtOrDefault(i);
                if (child == null || !child.Visible)
                    continue;
                CCRect box = child.BoundingBoxTransformedToWorld;
                if (!IsEmpty(box))
                {
                    if (union == null)
                        union = box;
                    else
                    {
                        CCRect u = union.Value;
                        float minX = Math.Min(u.MinX, box.MinX), minY = Math.Min(u.MinY, box.MinY);
                        float maxX = Math.Max(u.MaxX, box.MaxX), maxY = Math.Max(u.MaxY, box.MaxY);
                        union = new CCRect(minX, minY, maxX - minX, maxY - minY);
                    }
                }
                UniteDescendants(child, ref union);
            }
        }

        #endregion
    }
}
