// Stands in for Xamarin.Android's Android.Views.ViewGroup: a view holding child views, and its
// LayoutParams.
using System.Collections.Generic;

namespace Android.Views
{
    public class ViewGroup : View
    {
        readonly List<View> children = new List<View>();

        public int ChildCount
        {
            get { return children.Count; }
        }

        public View GetChildAt(int index)
        {
            return index >= 0 && index < children.Count ? children[index] : null;
        }

        public virtual void AddView(View child)
        {
            // Android throws IllegalStateException when the child already has a parent; this stub
            // adds it anyway.
            children.Add(child);
        }

        internal override View FindViewTraversal(int id)
        {
            if (Id == id)
                return this;
            foreach (View child in children)
            {
                View found = child.FindViewTraversal(id);
                if (found != null)
                    return found;
            }
            return null;
        }

        public class LayoutParams
        {
            public int Width;
            public int Height;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }
        }
    }
}
