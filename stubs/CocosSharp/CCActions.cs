// Stands in for the CocosSharp actions the game runs: CCAnimate (a sprite's frames over time) inside
// CCRepeatForever, with their bases CCAction, CCFiniteTimeAction and the running CCActionState. As
// in CocosSharp, an action only describes; CCNode.RunAction starts a state on the node, which
// CCGameView.RunFrame steps by the frame's time while the node is in the running scene.
using System;

namespace CocosSharp
{
    public abstract class CCAction
    {
        internal CCAction()
        {
        }

        internal abstract CCActionState StartAction(CCNode target);
    }

    public abstract class CCFiniteTimeAction : CCAction
    {
        internal CCFiniteTimeAction(float duration)
        {
            Duration = duration;
        }

        internal float Duration { get; }
    }

    public abstract class CCActionState
    {
        internal CCActionState(CCNode target)
        {
            Target = target;
        }

        internal CCNode Target { get; }

        internal abstract bool IsDone { get; }

        internal abstract void Step(float dt);
    }

    // A finite action's run: the first step starts the clock, each later one adds its time, and
    // Update gets the part of the duration done (0 to 1).
    internal abstract class CCFiniteTimeActionState : CCActionState
    {
        bool firstTick = true;

        internal CCFiniteTimeActionState(CCFiniteTimeAction action, CCNode target) : base(target)
        {
            Duration = action.Duration;
        }

        internal float Duration { get; }

        internal float Elapsed { get; private set; }

        internal override bool IsDone
        {
            get { return Elapsed >= Duration; }
        }

        internal override void Step(float dt)
        {
            if (firstTick)
            {
                firstTick = false;
                Elapsed = 0;
            }
            else
                Elapsed += dt;
            Update(Duration > 0 ? Math.Max(0, Math.Min(1, Elapsed / Duration)) : 1);
        }

        internal abstract void Update(float time);
    }

    public class CCRepeatForever : CCAction
    {
        readonly CCFiniteTimeAction innerAction;

        public CCRepeatForever(CCFiniteTimeAction action)
        {
            innerAction = action;
        }

        internal override CCActionState StartAction(CCNode target)
        {
            return new CCRepeatForeverState(innerAction, target);
        }

        // Restarts the inner action whenever it is done, carrying the time past its end over.
        sealed class CCRepeatForeverState : CCActionState
        {
            readonly CCFiniteTimeAction innerAction;
            CCFiniteTimeActionState innerState;

            internal CCRepeatForeverState(CCFiniteTimeAction innerAction, CCNode target) : base(target)
            {
                this.innerAction = innerAction;
                innerState = (CCFiniteTimeActionState)innerAction.StartAction(target);
            }

            internal override bool IsDone
            {
                get { return false; }
            }

            internal override void Step(float dt)
            {
                innerState.Step(dt);
                if (innerState.IsDone && innerState.Duration > 0)
                {
                    float over = innerState.Elapsed - innerState.Duration;
                    innerState = (CCFiniteTimeActionState)innerAction.StartAction(Target);
                    innerState.Step(0);
                    innerState.Step(Math.Min(over, innerState.Duration));
                }
                else if (innerState.IsDone)
                    innerState = (CCFiniteTimeActionState)innerAction.StartAction(Target);
            }
        }
    }

    public class CCAnimate : CCFiniteTimeAction
    {
        readonly CCAnimation animation;

        public CCAnimate(CCAnimation animation) : base(animation.Duration)
        {
            this.animation = animation;
        }

        internal override CCActionState StartAction(CCNode target)
        {
            return new CCAnimateState(this, target);
        }

        // Shows frame i of n from i/n of the duration on, on the target sprite.
        sealed class CCAnimateState : CCFiniteTimeActionState
        {
            readonly CCSpriteFrame[] frames;
            int nextFrame;

            internal CCAnimateState(CCAnimate action, CCNode target) : base(action, target)
            {
                frames = action.animation.Frames.ToArray();
            }

            internal override void Update(float time)
            {
                var sprite = Target as CCSprite;
                int shown = -1;
                while (nextFrame < frames.Length && (float)nextFrame / frames.Length <= time)
                    shown = nextFrame++;
                if (shown >= 0 && sprite != null)
                    sprite.SpriteFrame = frames[shown];
            }
        }
    }
}
