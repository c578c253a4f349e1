// Stands in for Xamarin.Android's Android.Content.Context and Android.Content.Res.AssetManager:
// the app's assets are src/Assets/, copied beside the running program as Assets/.
using System;
using System.IO;
using Android.Content.Res;

namespace Android.Content
{
    public abstract class Context
    {
        readonly AssetManager assets = new AssetManager();

        public virtual AssetManager Assets
        {
            get { return assets; }
        }
    }
}

namespace Android.Content.Res
{
    public sealed class AssetManager
    {
        internal AssetManager()
        {
        }

        public Stream Open(string fileName)
        {
            return File.OpenRead(Path.Combine(AppContext.BaseDirectory, "Assets", fileName));
        }
    }
}
