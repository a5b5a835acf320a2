// Stand-in of Android's views and widgets that the app calls: plain objects that the text-mode
// device stand-in (Device.cs) inflates from the layouts, prints and taps. Not Android's code.
using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Text.Method;
using Android.Views;
using AndroidDevice;

namespace Android.Views
{
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

    [Flags]
    public enum GravityFlags { FillHorizontal = 7, Top = 48 }

    public interface IMenu { }

    public interface IMenuItem
    {
        int ItemId { get; }
    }

    class Menu : List<IMenuItem>, IMenu { }

    record MenuItem(int ItemId) : IMenuItem;

    public class MenuInflater
    {
        public void Inflate(int menuRes, IMenu menu) => ((Menu)menu).AddRange(Device.Current.MenuItems(menuRes));
    }

    public class LayoutInflater
    {
        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

        /// <summary>Attached to a given root, that root is returned, as Android does.</summary>
        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var view = Device.Current.Inflate(resource);
            if (root == null || !attachToRoot) return view;
            root.Children.Add(view);
            return root;
        }
    }

    public class View
    {
        internal Color? Background;

        public int Id { get; set; }
        public ViewStates Visibility { get; set; }
        /// <summary>
        /// Height is always 0 here, with no layout pass, unlike Android, which gives the laid-out
        /// height.
        /// </summary>
        public int Height => 0;
        public event EventHandler Click;

        public void SetBackgroundColor(Color color) => Background = color;
        public View FindViewById(int id) => FindViewById<View>(id);
        public T FindViewById<T>(int id) where T : View => All().OfType<T>().FirstOrDefault(v => v.Id == id);

        internal virtual IEnumerable<View> All() => [this];
        internal virtual void Tap() => Click?.Invoke(this, EventArgs.Empty);
        internal virtual string Describe() => Background is { } color ? $"[{color}]" : "";
    }

    public class ViewGroup : View
    {
        internal readonly List<View> Children = new();

        internal override IEnumerable<View> All() => base.All().Concat(Children.SelectMany(c => c.All()));
    }
}

namespace Android.Widget
{
    public enum ToastLength { Short = 0 }

    public class LinearLayout : ViewGroup { }

    public class RelativeLayout : ViewGroup { }

    public class FrameLayout : ViewGroup { }

    public class ImageView : View
    {
        /// <summary>
        /// The image is ignored and never printed here; Android sets it as the view's drawable.
        /// </summary>
        public void SetImageResource(int resId) { }
    }

    public class TextView : View
    {
        internal Color? TextColor;
        string _href;

        public enum BufferType { Normal }

        public string Text { get; set; }
        public LinkMovementMethod MovementMethod { get; set; }

        public Spanned TextFormatted
        {
            set => (Text, _href) = (value.Text, value.Href);
        }

        public void SetTextColor(Color color) => TextColor = color;
        public void SetText(string text, BufferType type) => Text = text;
        public void SetText(int resid) => Text = Device.Current.GetString(resid);

        /// <summary>With a LinkMovementMethod, a tap opens the link of its HTML text.</summary>
        internal override void Tap()
        {
            if (MovementMethod != null && !string.IsNullOrEmpty(_href)) Device.Current.Event($"opened URI {_href}");
            else base.Tap();
        }

        internal override string Describe() => $"{Text}{(TextColor is { } color ? $" ({color})" : "")} {base.Describe()}";
    }

    public class Button : TextView { }

    public class EditText : TextView { }

    public class CompoundButton : Button
    {
        bool _checked;

        public record CheckedChangeEventArgs(bool IsChecked);

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        /// <summary>A change raises CheckedChange, from code too.</summary>
        public bool Checked
        {
            get => _checked;
            set
            {
                if (_checked == value) return;
                _checked = value;
                CheckedChange?.Invoke(this, new(value));
            }
        }

        internal override void Tap() => Checked = !Checked;
        internal override string Describe() => $"{base.Describe()} [{(Checked ? "on" : "off")}]";
    }

    public class Switch : CompoundButton { }

    public class SeekBar : View
    {
        int _progress;

        public record ProgressChangedEventArgs(int Progress, bool FromUser);

        public event EventHandler<ProgressChangedEventArgs> ProgressChanged;

        public int Max { get; set; }

        public int Progress
        {
            get => _progress;
            // Setting Progress here does not clamp it to 0..Max, unlike Android, which does; only
            // Drag clamps.
            set => SetProgress(value, false);
        }

        internal void Drag(int progress) => SetProgress(Math.Clamp(progress, 0, Max), true);

        void SetProgress(int progress, bool fromUser)
        {
            if (_progress == progress) return;
            _progress = progress;
            ProgressChanged?.Invoke(this, new(progress, fromUser));
        }

        internal override string Describe() => $"{Progress}/{Max}";
    }

    public abstract class BaseAdapter
    {
        public abstract int Count { get; }
        public abstract long GetItemId(int position);
        public abstract View GetView(int position, View convertView, ViewGroup parent);
        /// <summary>
        /// NotifyDataSetChanged does nothing here, where Android would redraw the list; the rows
        /// are read from the adapter again on each print.
        /// </summary>
        public void NotifyDataSetChanged() { }
    }

    public abstract class BaseAdapter<T> : BaseAdapter
    {
        public abstract T this[int position] { get; }
    }

    public class AdapterView : ViewGroup
    {
        public record ItemClickEventArgs(int Position);

        public event EventHandler<ItemClickEventArgs> ItemClick;

        internal void ClickItem(int position) => ItemClick?.Invoke(this, new(position));
    }

    /// <summary>Its rows come from the adapter each time the screen is printed.</summary>
    public class ListView : AdapterView
    {
        public BaseAdapter Adapter { get; set; }
    }

    public class Toast
    {
        public Toast(Context context) { }

        public ToastLength Duration { get; set; }
        public View View { get; set; }

        /// <summary>
        /// Gravity and offsets are ignored in this stub; Android positions the toast by them.
        /// </summary>
        public void SetGravity(GravityFlags gravity, int xOffset, int yOffset) { }

        public void Show() =>
            Device.Current.Event($"toast: {string.Join(" ", View.All().OfType<TextView>().Select(t => t.Text))} {View.Describe()}".Trim());
    }
}
