// Stand-in of the AndroidX (Fragment, AppCompat) and Material classes that the app calls, run by the
// text-mode device stand-in (Device.cs). Not their code: only the called members.
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidDevice;
using AndroidX.AppCompat.Widget;
using AndroidX.Fragment.App;

namespace AndroidX.Fragment.App
{
    public class Fragment
    {
        internal View View;

        public FragmentActivity Activity { get; internal set; }
        public Context Context => Activity;
        public LayoutInflater LayoutInflater => Activity.LayoutInflater;
        public bool HasOptionsMenu { get; set; }

        public string GetString(int resId) => Activity.GetString(resId);

        public virtual void OnCreate(Bundle savedInstanceState) { }
        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;
        public virtual void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater) { }
        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;
        public virtual void OnResume() { }
        public virtual void OnPause() { }
        public virtual void OnStop() { }
        public virtual void OnDestroy() { }
        public virtual void OnSaveInstanceState(Bundle outState) { }
    }

    public class FragmentActivity : Activity
    {
        /// <summary>
        /// This stub makes a new manager on each access, unlike AndroidX, which returns the same
        /// FragmentManager for the activity.
        /// </summary>
        public FragmentManager SupportFragmentManager => new(this);
    }

    public class FragmentManager(FragmentActivity host)
    {
        public FragmentTransaction BeginTransaction() => new(host);
    }

    public class FragmentTransaction(FragmentActivity host)
    {
        int _containerViewId;
        Fragment _fragment;

        public FragmentTransaction Replace(int containerViewId, Fragment fragment)
        {
            (_containerViewId, _fragment) = (containerViewId, fragment);
            return this;
        }

        /// <summary>The shown fragment is torn down, the new one created in the container, resumed
        /// when its activity is, and the options menu rebuilt.</summary>
        public int CommitAllowingStateLoss()
        {
            // This stub commits at once, unlike AndroidX, which schedules the commit to run later
            // on the main thread and returns a negative id, not 0, when the transaction isn't on
            // the back stack.
            var container = host.FindViewById<ViewGroup>(_containerViewId);
            if (host.Shown is { } old)
            {
                if (old == _fragment) return 0;
                if (host.Resumed) old.OnPause();
                old.OnStop();
                old.OnDestroy();
                container.Children.Remove(old.View);
            }
            host.Shown = _fragment;
            _fragment.Activity = host;
            _fragment.OnCreate(null);
            _fragment.View = _fragment.OnCreateView(host.LayoutInflater, container, null);
            container.Children.Add(_fragment.View);
            if (!host.Resumed) return 0;
            _fragment.OnResume();
            host.BuildOptionsMenu();
            return 0;
        }
    }
}

namespace AndroidX.AppCompat.App
{
    public class AppCompatActivity : FragmentActivity
    {
        public ActionBar SupportActionBar { get; private set; }

        /// <summary>
        /// This stub ignores the toolbar, unlike AppCompat, which makes it the activity's action
        /// bar so the bar's title and icon show on it.
        /// </summary>
        public void SetSupportActionBar(Toolbar toolbar) => SupportActionBar = new();
    }

    public class ActionBar
    {
        public string Title { get; set; }

        /// <summary>
        /// This stub's body is empty, unlike AppCompat, which shows the icon.
        /// </summary>
        public void SetIcon(int resId) { }
    }

    public class AlertDialog
    {
        /// <summary>Show puts the dialog on the device's screen until one of its buttons is pressed.</summary>
        public class Builder(Context context)
        {
            readonly Dialog _dialog = new();

            public Builder SetTitle(string title) => Set(() => _dialog.Title = title);
            public Builder SetTitle(int titleId) => SetTitle(context.GetString(titleId));
            public Builder SetMessage(string message) => Set(() => _dialog.Message = message);
            public Builder SetMessage(int messageId) => SetMessage(context.GetString(messageId));
            public Builder SetPositiveButton(int textId, EventHandler handler) => Button("positive", textId, handler);
            public Builder SetNegativeButton(int textId, EventHandler handler) => Button("negative", textId, handler);
            public Builder SetNeutralButton(int textId, EventHandler handler) => Button("neutral", textId, handler);

            public AlertDialog Show()
            {
                Device.Current.Dialog = _dialog;
                return new();
            }

            Builder Button(string which, int textId, EventHandler handler) =>
                Set(() => _dialog.Buttons[which] = (context.GetString(textId), handler));

            Builder Set(Action set)
            {
                set();
                return this;
            }
        }
    }
}

namespace AndroidX.AppCompat.Widget
{
    public class Toolbar : ViewGroup { }
}

namespace Google.Android.Material.Navigation
{
    public class NavigationBarView : FrameLayout
    {
        internal List<IMenuItem> Menu;
        IOnItemSelectedListener _listener;

        public interface IOnItemSelectedListener
        {
            bool OnNavigationItemSelected(IMenuItem item);
        }

        public void SetOnItemSelectedListener(IOnItemSelectedListener listener) => _listener = listener;

        internal void Select(IMenuItem item) => _listener?.OnNavigationItemSelected(item);

        internal override string Describe() => string.Join(" ", Menu.Select(i => Device.Current.Name(i.ItemId)));
    }
}

namespace Google.Android.Material.BottomNavigation
{
    public class BottomNavigationView : Google.Android.Material.Navigation.NavigationBarView { }
}

namespace Google.Android.Material.FloatingActionButton
{
    public class FloatingActionButton : ImageView { }
}
