// Stand-in for the FairyGUI UI library: a display tree with no rendering. A package's views are
// read from dataPath/Resources/NAME.xml, in a plain form: nested component, button, text and
// loader elements by name, and controller elements with their page count.
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using UnityEngine;

namespace FairyGUI
{
    public delegate void EventCallback0();

    public delegate void EventCallback1(EventContext context);

    public class EventContext
    {
        public object data;
    }

    public class EventListener
    {
        private readonly List<Delegate> callbacks = new List<Delegate>();

        public void Add(EventCallback0 callback)
        {
            callbacks.Add(callback);
        }

        public void Add(EventCallback1 callback)
        {
            callbacks.Add(callback);
        }

        /// <summary>Delivers an event, as the host does for a click or a clicked link.</summary>
        public void Call(object data = null)
        {
            foreach (Delegate callback in callbacks.ToArray())
            {
                if (callback is EventCallback0 callback0)
                    callback0();
                else
                    ((EventCallback1)callback)(new EventContext { data = data });
            }
        }
    }

    public class GObject
    {
        public string name;
        public Vector2 xy;
        public float width, height;
        public GComponent parent;
        public readonly EventListener onClick = new EventListener();
        public readonly EventListener onClickLink = new EventListener();

        public GComponent asCom => this as GComponent;

        public GTextField asTextField => this as GTextField;

        public void MakeFullScreen()
        {
            width = GRoot.inst.width;
            height = GRoot.inst.height;
        }

        public virtual void Dispose()
        {
            parent?.RemoveChild(this);
        }
    }

    public class GTextField : GObject
    {
        public string text = "";
    }

    public class NTexture
    {
        public Texture nativeTexture;

        public NTexture(Texture texture)
        {
            nativeTexture = texture;
        }
    }

    public class GLoader : GObject
    {
        private string _url;

        public NTexture texture;

        public string url
        {
            get => _url;
            set
            {
                _url = value;
                LoadExternal();
            }
        }

        protected virtual void LoadExternal() { }

        protected void onExternalLoadSuccess(NTexture texture)
        {
            this.texture = texture;
        }

        protected void onExternalLoadFailed()
        {
            texture = null;
        }
    }

    public class Controller
    {
        public string name;
        public int pageCount;
        private int _selectedIndex;

        public int selectedIndex
        {
            get => _selectedIndex;
            set => _selectedIndex = value >= 0 && value < pageCount ? value : throw new ArgumentOutOfRangeException(nameof(value));
        }
    }

    public class ScrollPane
    {
        public float posY;

        public void ScrollTop()
        {
            posY = 0;
        }
    }

    public class GComponent : GObject
    {
        public readonly List<GObject> children = new List<GObject>();
        public readonly List<Controller> Controllers = new List<Controller>();
        public ScrollPane scrollPane;

        public GObject AddChild(GObject child)
        {
            child.parent?.RemoveChild(child);
            children.Add(child);
            child.parent = this;
            return child;
        }

        public GObject RemoveChild(GObject child)
        {
            if (children.Remove(child))
                child.parent = null;
            return child;
        }

        public GObject GetChild(string name)
        {
            return children.Find(c => c.name == name);
        }

        public Controller GetController(string name)
        {
            return Controllers.Find(c => c.name == name);
        }
    }

    public class GButton : GComponent { }

    public class GRoot : GComponent
    {
        public static readonly GRoot inst = new GRoot();
        private float scaleFactor = 1;

        public new float width => Screen.width / scaleFactor;

        public new float height => Screen.height / scaleFactor;

        public void SetContentScaleFactor(float constantScaleFactor)
        {
            scaleFactor = constantScaleFactor;
        }
    }

    public static class UIConfig
    {
        public static bool bringWindowToFrontOnClick = true;
        public static string defaultFont = "";
    }

    public static class UIObjectFactory
    {
        private static Type loaderType = typeof(GLoader);

        public static void SetLoaderExtension(Type type)
        {
            loaderType = type;
        }

        internal static GLoader NewLoader()
        {
            return (GLoader)Activator.CreateInstance(loaderType);
        }
    }

    public class BaseFont
    {
        public string name;
    }

    public class DynamicFont : BaseFont
    {
        public Font nativeFont;

        public DynamicFont() { }

        public DynamicFont(string name, Font font)
        {
            this.name = name;
            nativeFont = font;
        }
    }

    public static class FontManager
    {
        private static readonly Dictionary<string, BaseFont> fonts = new Dictionary<string, BaseFont>();

        public static void RegisterFont(BaseFont font, string alias = null)
        {
            fonts[font.name] = font;
            if (alias != null)
                fonts[alias] = font;
        }

        public static BaseFont GetFont(string name)
        {
            // An unregistered name gives null here, while FairyGUI makes, keeps and returns a
            // dynamic font for it.
            return fonts.TryGetValue(name, out BaseFont font) ? font : null;
        }
    }

    public class UIPackage
    {
        public static bool unloadBundleByFGUI = true;
        private static readonly Dictionary<string, XElement> packages = new Dictionary<string, XElement>();

        public string name;

        public static UIPackage AddPackage(string assetPath)
        {
            XElement package = XElement.Load(Application.dataPath + "/Resources/" + assetPath + ".xml");
            UIPackage result = new UIPackage { name = (string)package.Attribute("name") };
            packages[result.name] = package;
            return result;
        }

        public static GObject CreateObject(string pkgName, string resName)
        {
            // An unknown package name throws KeyNotFoundException here, while FairyGUI's
            // CreateObject gives null.
            foreach (XElement element in packages[pkgName].Elements())
            {
                if ((string)element.Attribute("name") == resName)
                    return Build(element);
            }
            return null;
        }

        private static GObject Build(XElement element)
        {
            GObject obj;
            switch (element.Name.LocalName)
            {
                case "text":
                    obj = new GTextField();
                    break;
                case "loader":
                    obj = UIObjectFactory.NewLoader();
                    break;
                default:
                    GComponent com = element.Name.LocalName == "button" ? new GButton() : new GComponent();
                    if ((bool?)element.Attribute("scroll") == true)
                        com.scrollPane = new ScrollPane();
                    foreach (XElement child in element.Elements())
                    {
                        if (child.Name.LocalName == "controller")
                            com.Controllers.Add(new Controller { name = (string)child.Attribute("name"), pageCount = (int)child.Attribute("pages") });
                        else
                            com.AddChild(Build(child));
                    }
                    obj = com;
                    break;
            }
            obj.name = (string)element.Attribute("name");
            if (obj is GLoader loader && element.Attribute("url") != null)
                loader.url = (string)element.Attribute("url");
            return obj;
        }
    }
}
