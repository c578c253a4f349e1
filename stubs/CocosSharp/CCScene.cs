// Stands in for CocosSharp's CCScene, CCLayer, CCCamera, CCDirector and CCStats, with the enums
// CCCameraProjection and CCViewResolutionPolicy. A scene belongs to a game view; each layer has a
// camera that shows part of the layer's world (the design area until the game moves it).
namespace CocosSharp
{
    public enum CCCameraProjection
    {
        Projection3D
    }

    public enum CCViewResolutionPolicy
    {
        // The whole design area is shown, as large as the screen allows, keeping its aspect ratio.
        ShowAll
    }

    public class CCScene : CCNode
    {
        public CCScene(CCGameView gameView)
        {
            GameView = gameView;
        }

        public virtual CCGameView GameView { get; protected set; }
    }

    public class CCLayer : CCNode
    {
        public static CCCameraProjection DefaultCameraProjection = CCCameraProjection.Projection3D;

        CCCamera camera;

        public CCLayer()
        {
        }

        /// <summary>The layer's camera; made, showing the design area, once the layer is in a scene.</summary>
        public override CCCamera Camera
        {
            get
            {
                if (camera == null)
                {
                    CCScene scene = Scene;
                    if (scene != null && scene.GameView != null)
                    {
                        CCSize design = scene.GameView.DesignSize;
                        camera = new CCCamera(design);
                    }
                }
                return camera;
            }
            set { camera = value; }
        }

        /// <summary>The size given, or else the design size of the layer's scene.</summary>
        public override CCSize ContentSize
        {
            get
            {
                CCSize size = base.ContentSize;
                if (size.Width == 0 && size.Height == 0)
                {
                    CCScene scene = Scene;
                    if (scene != null && scene.GameView != null)
                        return scene.GameView.DesignSize;
                }
                return size;
            }
            set { base.ContentSize = value; }
        }
    }

    /// <summary>
    /// A camera looking down at TargetInWorldspace from CenterInWorldspace. From a distance of 400
    /// it shows exactly the design area (600x360) around the target; from distance d it shows d/400
    /// times that.
    /// </summary>
    public class CCCamera
    {
        internal const float DesignDistance = 400;

        readonly CCSize designSize;

        internal CCCamera(CCSize designSize)
        {
            this.designSize = designSize;
            TargetInWorldspace = new CCPoint3(designSize.Width / 2, designSize.Height / 2, 0);
            CenterInWorldspace = new CCPoint3(designSize.Width / 2, designSize.Height / 2, DesignDistance);
        }

        public CCPoint3 CenterInWorldspace { get; set; }

        public CCPoint3 TargetInWorldspace { get; set; }

        // World units per design point.
        float Zoom
        {
            get { return (CenterInWorldspace.Z - TargetInWorldspace.Z) / DesignDistance; }
        }

        /// <summary>The world point shown at a design point (origin bottom left).</summary>
        internal CCPoint DesignToWorld(CCPoint design)
        {
            float zoom = Zoom;
            return new CCPoint(
                TargetInWorldspace.X + (design.X - designSize.Width / 2) * zoom,
                TargetInWorldspace.Y + (design.Y - designSize.Height / 2) * zoom);
        }

        /// <summary>The part of the world the camera shows.</summary>
        internal CCRect VisibleWorldRect
        {
            get
            {
                CCPoint lowerLeft = DesignToWorld(new CCPoint(0, 0));
                CCPoint upperRight = DesignToWorld(new CCPoint(designSize.Width, designSize.Height));
                return new CCRect(lowerLeft.X, lowerLeft.Y, upperRight.X - lowerLeft.X, upperRight.Y - lowerLeft.Y);
            }
        }
    }

    public class CCDirector
    {
        internal CCDirector()
        {
        }

        internal CCScene RunningScene { get; private set; }

        public void RunWithScene(CCScene scene)
        {
            RunningScene = scene;
        }
    }

    public class CCStats
    {
        internal CCStats()
        {
        }

        public bool Enabled { get; set; }
    }
}
