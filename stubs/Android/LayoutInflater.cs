// Stands in for Xamarin.Android's Android.Views.LayoutInflater: reads Resources/layout/<name>.axml
// beside the running program (src/Resources/layout/), the layout's name and each view's id coming
// from the app's generated Resource class (Resource.Layout, Resource.Id).
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml.Linq;

namespace Android.Views
{
    static class LayoutInflater
    {
        static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";

        // Java class names of views whose C# binding lives under another namespace.
        static readonly Dictionary<string, string> JavaNames = new Dictionary<string, string>
        {
            { "com.google.android.gms.ads.AdView", "Android.Gms.Ads.AdView" }
        };

        /// <summary>
        /// Unlike Android's Inflate(int, ViewGroup), this takes no root, and of each element's
        /// attributes it reads only android:id; layout_width, visibility and the rest are ignored,
        /// while Android's inflater applies them.
        /// </summary>
        internal static View Inflate(int layoutResId)
        {
            string name = ResourceName("Layout", layoutResId);
            if (name == null)
                throw new ArgumentException("No layout resource with id " + layoutResId);
            string path = Path.Combine(AppContext.BaseDirectory, "Resources", "layout", name + ".axml");
            return Create(XDocument.Load(path).Root);
        }

        static View Create(XElement element)
        {
            Type type = FindViewType(element.Name.LocalName);
            // An unknown tag throws InvalidOperationException here; Android's inflater throws
            // InflateException.
            if (type == null)
                throw new InvalidOperationException("Unknown view <" + element.Name.LocalName + "> in layout");
            var view = (View)Activator.CreateInstance(type);
            string id = (string)element.Attribute(AndroidNs + "id");
            if (id != null)
                view.Id = ResourceValue("Id", id.Substring(id.IndexOf('/') + 1));
            foreach (XElement child in element.Elements())
                ((ViewGroup)view).AddView(Create(child));
            return view;
        }

        static Type FindViewType(string elementName)
        {
            var names = new List<string> { elementName, "Android.Widget." + elementName, "Android.Views." + elementName };
            if (JavaNames.TryGetValue(elementName, out string mapped))
                names.Insert(0, mapped);
            foreach (string name in names)
                foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    Type type = assembly.GetType(name);
                    if (type != null && typeof(View).IsAssignableFrom(type))
                        return type;
                }
            return null;
        }

        // The nested classes (Layout, Id...) of the app's generated Resource class.
        static IEnumerable<Type> ResourceClasses(string kind)
        {
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (assembly.IsDynamic)
                    continue;
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types;
                }
                foreach (Type type in types)
                    if (type != null && type.Name == kind && type.DeclaringType != null && type.DeclaringType.Name == "Resource")
                        yield return type;
            }
        }

        static string ResourceName(string kind, int value)
        {
            foreach (Type type in ResourceClasses(kind))
                foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Static))
                    if (field.FieldType == typeof(int) && (int)field.GetValue(null) == value)
                        return field.Name;
            return null;
        }

        static int ResourceValue(string kind, string name)
        {
            foreach (Type type in ResourceClasses(kind))
            {
                FieldInfo field = type.GetField(name, BindingFlags.Public | BindingFlags.Static);
                if (field != null)
                    return (int)field.GetValue(null);
            }
            throw new InvalidOperationException("No resource id named " + name);
        }
    }
}
