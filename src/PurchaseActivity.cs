/*
 * Shows the in-app and free product lists and handles buying and restoring. OnCreate binds both
 * lists to adapters over the product service's shared lists, then connects billing and loads
 * products on a thread-pool task, whose UI changes go through RunOnUiThread. A click on an
 * available in-app product starts a purchase and refreshes the list, a click on a free product
 * opens its app page through MarketHelper, and the restore menu item asks the service to restore
 * owned products. Errors are published through ExceptionHelper and, except ItemAlreadyOwned, shown
 * in a dialog; OnDestroy detaches clicks and stops the service.
 */
using Android.App;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using Quavivel.Maui.Common.Android.Services;
using Quavivel.PasswordGenerator.Exceptions;
using Quavivel.PasswordGenerator.Helpers;
using Quavivel.PasswordGenerator.Services;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using AlertDialog = AndroidX.AppCompat.App.AlertDialog;

namespace Quavivel.PasswordGenerator
{
    [Activity(Label = "PurchaseActivity")]
    public class PurchaseActivity : AppCompatActivity
    {
        #region Services
        /// <summary>
        /// Both services are read through their static Instance on each access, so this activity
        /// shares their state with every other user of them.
        /// </summary>
        private LoggingService _loggingService { get => LoggingService.Instance; }
        private ProductManagementService _productService { get => ProductManagementService.Instance; }
        #endregion

        private const string _tag = "PurchaseActivity";
        private ListView _lvInAppProducts;
        private ListView _lvFreeProducts;
        private TextView _tvLoadingMessage;
        /// <summary>
        /// Kept in a field so OnProductsLoaded can call NotifyDataSetChanged after loading, buying
        /// or restoring.
        /// </summary>
        ProductListAdapter _productAdapter;

        protected override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.purchase_layout);

            var toolbar = FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);

            SupportActionBar.SetIcon(Resource.Drawable.icon_64);
            SupportActionBar.Title = GetString(Resource.String.credits_and_purchases);

            // Must follow SetContentView and precede the adapter assignments below, since it fills
            // the ListView fields they are set on.
            SetupControls();

            // Connecting is not awaited, so OnCreate returns at once and the adapters below may be
            // set before or after loading finishes; the null-conditional in OnProductsLoaded
            // covers the case where loading finishes first.
            Task.Run(async () =>
            {
                await ConnectBillingAsync();
            });

            // The adapter keeps the list reference it is given, so once notified it shows whatever
            // the service has put into that same list.
            _productAdapter = new ProductListAdapter(this, _productService.ListOfProducts);
            _lvInAppProducts.Adapter = _productAdapter;

            // This adapter is not kept in a field; OnFreeProdcutItemClick reads it back from the
            // ListView.
            _lvFreeProducts.Adapter = new ProductListAdapter(this, _productService.ListOfFreeProducts);
        }

        private void SetupControls()
        {
            _lvInAppProducts = FindViewById<ListView>(Resource.Id.lvInAppProducts);
            _lvFreeProducts = FindViewById<ListView>(Resource.Id.lvFreeProducts);
            _tvLoadingMessage = FindViewById<TextView>(Resource.Id.tvLoadingMessage);

            // Both handlers are detached in OnDestroy; the lists need separate handlers because
            // in-app and free products are looked up and acted on differently.
            _lvInAppProducts.ItemClick += OnProdcutItemClick;
            _lvFreeProducts.ItemClick += OnFreeProdcutItemClick;
        }

        /// <summary>
        /// Click handlers are detached before awaiting the billing disconnect, so no item clicks
        /// are handled while teardown is in progress. The base call comes before the await, as
        /// Android requires it before OnDestroy returns.
        /// </summary>
        protected async override void OnDestroy()
        {
            _lvInAppProducts.ItemClick -= OnProdcutItemClick;
            _lvFreeProducts.ItemClick -= OnFreeProdcutItemClick;

            base.OnDestroy();

            await DisconnectBillingAsync();
        }

        /// <summary>
        /// Inflates the menu holding the restore item that OnOptionsItemSelected handles.
        /// </summary>
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.purchase_menu, menu);
            return base.OnCreateOptionsMenu(menu);
        }

        /// <summary>
        /// The order is fixed: the service is started with this activity before products are
        /// loaded, and the loading label is hidden only after loading succeeds. A failure in either
        /// step leaves the label visible, now showing the error text.
        /// </summary>
        private async Task ConnectBillingAsync()
        {
            try
            {
                #region Update UI (Start connecting)
                UpdateLoadingMessage(GetString(Resource.String.MsgConnectingToPlayStore));
                #endregion

                #region Billing Client - v7: Connections
                await _productService.StartAsync(this);
                #endregion

                #region Billing Client - v7: Query Purchases / Product Details
                await _productService.LoadProductsAsync(ProductType.All);
                #endregion

                #region Update UI (Connected)
                OnProductsLoaded();
                #endregion
            }
            catch (Exception ex)
            {
                ExceptionHelper.Publish(ex, nameof(ConnectBillingAsync));

                #region Update UI (Error)
                UpdateLoadingMessage(GetString(Resource.String.MsgErrorLoadingProductsFromPlayStore));
                #endregion
            }
        }

        /// <summary>
        /// Stop failures are published and swallowed, since this runs from async void OnDestroy,
        /// where a thrown exception would have no caller to catch it.
        /// </summary>
        private async Task DisconnectBillingAsync()
        {
            try
            {
                await _productService.StopAsync();
            }
            catch (Exception ex)
            {
                ExceptionHelper.Publish(ex, nameof(DisconnectBillingAsync));
            }
        }

        /// <summary>
        /// Goes through RunOnUiThread because the background connect task calls it; it also makes
        /// the label visible again in case OnProductsLoaded had hidden it.
        /// </summary>
        private void UpdateLoadingMessage(string message)
        {
            RunOnUiThread(() =>
            {
                _tvLoadingMessage.Text = message;
                _tvLoadingMessage.Visibility = ViewStates.Visible;
            });
        }

        /// <summary>
        /// Hides the loading label and redraws the in-app list; used after loading, after a
        /// purchase and after a successful restore.
        /// </summary>
        private void OnProductsLoaded()
        {
            RunOnUiThread(() =>
            {
                _tvLoadingMessage.Visibility = ViewStates.Gone;
                _productAdapter?.NotifyDataSetChanged();
            });
        }

        /// <summary>
        /// async void because it is an event handler; both catch blocks keep purchase exceptions
        /// from escaping to the UI thread.
        /// </summary>
        private async void OnProdcutItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            // e.Position indexes the service list directly, which matches the clicked row only
            // because the adapter wraps that same list.
            var product = _productService.ListOfProducts[e.Position];

            // NOTE: Only allow purchase for available items
            if (product.State != ProductState.Available)
            {
                return;
            }

            try
            {
                // The buy event is logged before the purchase is attempted, so it is recorded even
                // when PurchaseAsync throws.
                _loggingService.TrackProductBuyEvent(product.ProductId);
                await _productService.PurchaseAsync(product);

                //NOTE: Adapter Update
                OnProductsLoaded();
            }
            catch (InAppPurchaseException pEx)
            {
                Android.Util.Log.Debug(_tag, $"PurchaseError: {pEx.PurchaseError}, Message: {pEx.Message}");
                ExceptionHelper.Publish(pEx, nameof(OnProdcutItemClick));
                // NOTE: In general we should only fail silently if a user clicks on an item twice by
                //       accident and avoid showing this particular error message.
                if (pEx.PurchaseError != PurchaseError.ItemAlreadyOwned) 
                {
                    // The message is the generic purchase-error string, a new line, then the
                    // exception's own message.
                    AlertDialog.Builder dialog = new (this);
                    dialog.SetTitle(product.Name);
                    dialog.SetMessage(GetString(Resource.String.MsgAnErrorOccuredWhilePurachsing) 
                        + Environment.NewLine 
                        + pEx.Message);
                    // The OK handler does nothing, so the button only closes the dialog.
                    dialog.SetPositiveButton(Resource.String.btnOk, (a, i) => { return; });
                    dialog.Show();
                }
            }
            catch (Exception ex)
            {
                // Any other failure gets the same dialog, with only the generic message and no
                // exception text.
                Android.Util.Log.Debug(_tag, ex.ToString());
                ExceptionHelper.Publish(ex, nameof(OnProdcutItemClick));
                AlertDialog.Builder dialog = new (this);
                dialog.SetTitle(product.Name);
                dialog.SetMessage(Resource.String.MsgAnErrorOccuredWhilePurachsing);
                dialog.SetPositiveButton(Resource.String.btnOk, (a, i) => { return; });
                dialog.Show();
            }
        }

        /// <summary>
        /// Any failure here, including a bad position or a failed cast, is published and then falls
        /// back to opening one fixed app page.
        /// </summary>
        private void OnFreeProdcutItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            try
            {
                // The product comes from this ListView's own adapter, which was built over
                // ListOfFreeProducts, not from the in-app list.
                var product = ((ProductListAdapter)_lvFreeProducts.Adapter)[e.Position];
                MarketHelper.NavigateToApp(this, product.ProductId);
                // Logged after navigation, so an exception from NavigateToApp skips this event.
                _loggingService.TrackProductBuyEvent(product.Name);
            }
            catch (Exception ex)
            {
                ExceptionHelper.Publish(ex, nameof(OnFreeProdcutItemClick));
                MarketHelper.NavigateToApp(this, @"com.quavivel.alphabetmatchplus");
            }
        }

        /// <summary>
        /// Returns true for the restore item to mark it handled, while the restore goes on
        /// asynchronously after this returns; other items go to the base class.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.mi_restore: // NOTE: Restore Purchase
                    OnRestorePurchasesAsync();
                    return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// The bool from RestoreAsync decides the outcome: true refreshes the list, and false tells
        /// the user nothing was found. Every exception is caught here, because nothing awaits this
        /// async void method.
        /// </summary>
        private async void OnRestorePurchasesAsync()
        {
            try
            {
                _loggingService.TrackEvent(LoggingService.ClickedRestore);

                // NOTE: If nothing was restored, tell the user
                if (await _productService.RestoreAsync(ProductType.All))
                {
                    OnProductsLoaded();
                }
                else
                {
                    // Reached when RestoreAsync returns false without throwing, so this dialog
                    // gives information and reports no error.
                    AlertDialog.Builder dialog = new (this);
                    dialog.SetTitle(Resource.String.RestorePurchase);
                    dialog.SetMessage(Resource.String.MsgRestorePurchaseNotFoundItems);
                    dialog.SetPositiveButton(Resource.String.btnOk, (e, a) => { return; });
                    dialog.Show();
                }
            }
            catch (InAppPurchaseException pEx)
            {
                Android.Util.Log.Debug(_tag, $"PurchaseError: {pEx.PurchaseError}, Message: {pEx.Message}");
                ExceptionHelper.Publish(pEx, nameof(OnRestorePurchasesAsync));
                // NOTE: In general we should only fail silently if a user clicks on an item twice by
                //       accident and avoid showing this particular error message.
                if (pEx.PurchaseError != PurchaseError.ItemAlreadyOwned)
                {
                    // The title is the restore-error string and the message is the restore label
                    // followed by the exception text; as with purchases, ItemAlreadyOwned gets no
                    // dialog.
                    AlertDialog.Builder dialog = new (this);
                    dialog.SetTitle(Resource.String.MsgRestorePurchaseError);
                    dialog.SetMessage(GetString(Resource.String.RestorePurchase) + Environment.NewLine + pEx.Message);
                    dialog.SetPositiveButton(Resource.String.btnOk, (e, a) => { return; });
                    dialog.Show();
                }
            }
            catch (Exception ex)
            {
                // Other exceptions show the same error title, with only the restore label as the
                // message.
                Android.Util.Log.Debug(_tag, ex.ToString());
                ExceptionHelper.Publish(ex, nameof(OnRestorePurchasesAsync));
                AlertDialog.Builder dialog = new (this);
                dialog.SetTitle(Resource.String.MsgRestorePurchaseError);
                dialog.SetMessage(Resource.String.RestorePurchase);
                dialog.SetPositiveButton(Resource.String.btnOk, (e, a) => { return; });
                dialog.Show();
            }
        }
    }

    /// <summary>
    /// Binds Product items to row views for both product lists. It keeps a reference to the list it
    /// was given, so Count and the indexer follow later changes to that list, and it fills recycled
    /// rows passed in as convertView.
    /// </summary>
    class ProductListAdapter : BaseAdapter<Product>
    {
        List<Product> _items;
        Activity _context;

        public ProductListAdapter(Activity context, List<Product> items)
        {
            _context = context;
            _items = items;
        }

        /// <summary>
        /// Uses the position as the id, so an id marks a place in the list, not a product, and
        /// shifts if the list changes order.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }

        public override Product this[int position]
        {
            get { return _items[position]; }
        }

        public override int Count
        {
            get { return _items.Count; }
        }

        /// <summary>
        /// Fills a row in three steps: the texts, then an icon chosen by product id, then the buy,
        /// indicator and price views set from the product's state.
        /// </summary>
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            Product item = _items[position];
            // A recycled row still holds the previous product's values, so anything not set below
            // keeps what that product showed.
            View view = convertView;

            if (view == null) // otherwise create a new one
            {
                view = _context.LayoutInflater.Inflate(Resource.Layout.simple_product_listview_row, null);
            }

            var itemGlyph = view.FindViewById<ImageView>(Resource.Id.ivGlyph);
            var tvProductTitle = view.FindViewById<TextView>(Resource.Id.itemTitle);
            var tvProductDescription = view.FindViewById<TextView>(Resource.Id.itemDescription);
            var tvProductPrice = view.FindViewById<TextView>(Resource.Id.itemPrice);
            tvProductTitle.Text = item.Name;
            tvProductDescription.Text = item.Description;
            tvProductPrice.Text = item.FormattedPrice;

            // Only four product ids have an icon; any other id keeps the image left by the
            // recycled row or by the layout.
            switch (item.ProductId)
            {
                case @"noads":
                    itemGlyph.SetImageResource(Resource.Drawable.icon_adblock_64);
                    break;
                case @"com.quavivel.passwordmanager":
                    itemGlyph.SetImageResource(Resource.Drawable.lock_48);
                    break;
                case @"com.quavivel.alphabetmatchplus":
                    itemGlyph.SetImageResource(Resource.Drawable.icon_alphabet_match_128242);
                    break;
                case @"com.quavivel.fruitmatch":
                    itemGlyph.SetImageResource(Resource.Drawable.fruit_match_app_64);
                    break;
            }

            // Maps product state to the buy label, pending indicator and price. Purchased changes
            // the buy text but leaves its visibility as it is; Available resets what a recycled row
            // showed.
            switch (item.State)
            {
                case ProductState.Available: // NOTE: Can be purachased
#pragma warning disable CA1416
                    view.FindViewById<TextView>(Resource.Id.tvBuy).Visibility = ViewStates.Visible;
                    view.FindViewById<TextView>(Resource.Id.itemIndicator).Visibility = ViewStates.Gone;
                    view.FindViewById<TextView>(Resource.Id.tvBuy).SetText("Get", TextView.BufferType.Normal);
                    view.FindViewById<TextView>(Resource.Id.itemPrice).Visibility = ViewStates.Visible;
                    break;
                case ProductState.InProcessing: // NOTE: Processiong something
                    view.FindViewById<TextView>(Resource.Id.tvBuy).Visibility = ViewStates.Visible;
                    view.FindViewById<TextView>(Resource.Id.itemIndicator).Visibility = ViewStates.Gone;
                    // The price visibility is left as it was, so a row whose price was never
                    // hidden still shows it while pending.
                    view.FindViewById<TextView>(Resource.Id.tvBuy).SetText("Pending", TextView.BufferType.Normal);
                    break;
                case ProductState.AwaitingConfirmation: // NOTE: Awaiting Purchase Confirmation
                    // The buy text and price are hidden and the indicator is shown in their place.
                    view.FindViewById<TextView>(Resource.Id.tvBuy).Visibility = ViewStates.Gone;
                    view.FindViewById<TextView>(Resource.Id.itemIndicator).Visibility = ViewStates.Visible;
                    view.FindViewById<TextView>(Resource.Id.itemPrice).Visibility = ViewStates.Gone;
                    break;
                case ProductState.Purchased:
                    view.FindViewById<TextView>(Resource.Id.itemIndicator).Visibility = ViewStates.Gone;
                    // Uses a string resource, where Available and InProcessing set literal text.
                    view.FindViewById<TextView>(Resource.Id.tvBuy).SetText(Resource.String.MsgPurchased);
                    view.FindViewById<TextView>(Resource.Id.itemPrice).Visibility = ViewStates.Gone;
                    break;
            }

            return view;
        }
    }
}
