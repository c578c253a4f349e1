// Stands in for Xamarin.Android's Android.Views.View: a view with an id, a visibility and the
// system UI flags, found again by id through FindViewById.
namespace Android.Views
{
    public class View
    {
        public View()
        {
        }

        public virtual int Id { get; set; }

        public virtual ViewStates Visibility { get; set; } = ViewStates.Visible;

        public virtual StatusBarVisibility SystemUiVisibility { get; set; }

        public View FindViewById(int id)
        {
            return FindViewTraversal(id);
        }

        internal virtual View FindViewTraversal(int id)
        {
            return Id == id ? this : null;
        }
    }
}
