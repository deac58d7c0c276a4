/*
 * Sells and restores the single in-app purchase that turns ads off, and shows its store price.
 * PostStart, PurchaseCommand and RestorePurchasesCommand each connect to the shared billing plugin
 * and make their store calls. Each then disconnects and clears IsBusy in a finally block, so no
 * connection outlives one operation. A successful purchase or restore sets IsShowAds to false,
 * which writes the choice into app settings for other screens to read. Billing errors are mapped
 * to translated alerts, while user cancellation and unmapped errors are only logged or ignored; a
 * hidden tap counter offers another way to switch ads off.
 */
using System;
using System.Linq;
using System.Windows.Input;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using Acr.UserDialogs;
using Microsoft.AppCenter.Analytics;
using Plugin.InAppBilling;
using Plugin.InAppBilling.Abstractions;
using BubblesGame.Mobile.Core.Helpers;
using BubblesGame.Mobile.Core.Services.Interfaces;
using BubblesGame.Mobile.Core.ViewModels.Interfaces;

namespace BubblesGame.Mobile.Core.ViewModels
{
    public class RemoveAdsViewModel : BaseViewModel, IBackButtonViewModel
    {
        /// <summary>
        /// Store product identifier used for the price lookup, the purchase and the restore check.
        /// </summary>
        public const string IAPProductRemoveAds = "baremoveads";

        private readonly ILocalizeService _localizeService;
        private readonly IMvxNavigationService _navigationService;
        private readonly IAppManager _appManager;
        private readonly IAppSettings _appSettings;
        private readonly IUserDialogs _userDialogs;
        private readonly IMvxLog _mvxLog;

        /// <summary>
        /// Plugin singleton shared by every operation here; each use is bracketed by ConnectAsync
        /// and DisconnectAsync.
        /// </summary>
        private readonly IInAppBilling _billing;
        /// <summary>
        /// Translated once in the constructor and reused as the title of every error alert.
        /// </summary>
        private readonly string _errorTitle;

        /// <summary>
        /// Counts taps on the hidden trigger for the lifetime of this view model instance; it is
        /// never reset.
        /// </summary>
        private int _techAdsDisablingClickCount;

        /// <summary>
        /// No backing field: the getter and setter pass through to app settings, so the value
        /// persists and other screens reading IsShowAds see the change.
        /// </summary>
        public bool IsShowAds
        {
            get  => _appSettings.IsShowAds;
            set
            {
                if (IsShowAds == value)
                    return;

                _appSettings.IsShowAds = value;

                RaisePropertyChanged(nameof(IsShowAds));
            }
        }

        private string _localizedPrice;
        public string LocalizedPrice
        {
            get => _localizedPrice;

            set
            {
                // Ordinal comparison also treats two nulls as equal, so no notification is raised
                // in that case.
                if (string.Equals(_localizedPrice, value, StringComparison.Ordinal))
                    return;

                _localizedPrice = value;

                RaisePropertyChanged(nameof(LocalizedPrice));
            }
        }

        public RemoveAdsViewModel(
            ILocalizeService localizeService, IMvxNavigationService navigationService,
            IAppManager appManager, IAppSettings appSettings,
            IUserDialogs userDialogs, IMvxLog mvxLog)
        {
            _localizeService = localizeService;
            _navigationService = navigationService;
            _appManager = appManager;
            _appSettings = appSettings;
            _userDialogs = userDialogs;
            _mvxLog = mvxLog;

            _billing = CrossInAppBilling.Current;

            _errorTitle = _localizeService.Translate("RemoveAds_ErrorTitle");

            // Placeholder price shown until PostStart replaces it with the store's localized
            // price; it stays if the lookup fails or returns nothing.
            LocalizedPrice = "$0.99"; // Default localized price
        }

        public override async void PostStart()
        {
            base.PostStart();

            try
            {
                IsBusy = true;

                // If the connection fails the price lookup is skipped, but the finally block still
                // calls DisconnectAsync and clears IsBusy.
                if (await _billing.ConnectAsync())
                {
                    // Only the first returned product is used; an empty result keeps the current
                    // price.
                    var firstProductPrice = (await _billing.GetProductInfoAsync(ItemType.InAppPurchase, new[] { IAPProductRemoveAds })).FirstOrDefault();

                    if (firstProductPrice != null)
                    {
                        LocalizedPrice = firstProductPrice.LocalizedPrice;
                    }
                }
            }
            catch (Exception e)
            {
                // Lookup failures are only logged, because the default price remains on screen.
                _mvxLog.ErrorException(e.Message, e);
            }
            finally
            {
                await _billing.DisconnectAsync();

                IsBusy = false;
            }
        }

        public ICommand PurchaseCommand
        {
            get
            {
                return new MvxAsyncCommand(async () =>
                {
                    try
                    {
                        IsBusy = true;

                        // A failed connection shows the no-internet alert and returns; the finally
                        // block still disconnects, and the Analytics event at the end is skipped.
                        if (!await _billing.ConnectAsync())
                        {
                            await _userDialogs.AlertAsync(_localizeService.Translate("RemoveAds_NoInternet"), _errorTitle);
                            return;
                        }

                        //try to purchase item
                        var purchase = await _billing.PurchaseAsync(IAPProductRemoveAds, ItemType.InAppPurchase, "payload");

                        //possibility that a null came through.
                        if (purchase != null && purchase.State == PurchaseState.Purchased)
                        {
                            // Any other purchase state, or a null result, leaves ads on without a
                            // message.
                            IsShowAds = false;

                            await _userDialogs.AlertAsync(_localizeService.Translate("RemoveAds_WellDone"));
                        }
                    }
                    catch (InAppBillingPurchaseException purchaseEx)
                    {
                        //Billing Exception handle this based on the type
                        string message = string.Empty;

                        switch (purchaseEx.PurchaseError)
                        {
                            case PurchaseError.UserCancelled:
                                // Cancelling shows nothing: the return skips the alert and the
                                // Analytics event, though finally still runs.
                                return;
                            case PurchaseError.AppStoreUnavailable:
                                message = _localizeService.Translate("RemoveAds_StoreUnavailble");
                                break;
                            case PurchaseError.BillingUnavailable:
                                message = _localizeService.Translate("RemoveAds_BillingUnavailable");
                                break;
                            case PurchaseError.PaymentInvalid:
                                message = _localizeService.Translate("RemoveAds_InvalidPayment");
                                break;
                            case PurchaseError.PaymentNotAllowed:
                                message = _localizeService.Translate("RemoveAds_PaymentDisallowed");
                                break;
                            default:
                                break;
                        }

                        // Errors with no mapped message, such as those reaching the default case,
                        // are only traced and end the command early.
                        if (string.IsNullOrWhiteSpace(message))
                        {
                            _mvxLog.TraceException(purchaseEx.Message, purchaseEx);
                            return;
                        }
                        else
                        {
                            await _userDialogs.AlertAsync(message, _errorTitle);
                        }
                    }
                    catch (Exception ex)
                    {
                        //Something else has gone wrong, log it
                        _mvxLog.TraceException(ex.Message, ex);
                    }
                    finally
                    {
                        await _billing.DisconnectAsync();

                        IsBusy = false;
                    }

                    // Reached after a completed attempt, a shown mapped error, or a generic
                    // exception; every return above skips it.
                    Analytics.TrackEvent("Remove Ads Purchase");
                });
            }
        }

        public ICommand RestorePurchasesCommand
        {
            get
            {
                return new MvxAsyncCommand(async () =>
                {
                    try
                    {
                        IsBusy = true;

                        if (!await _billing.ConnectAsync())
                        {
                            await _userDialogs.AlertAsync(_localizeService.Translate("RemoveAds_NoInternet"), _errorTitle);
                            return;
                        }

                        //check purchases
                        var purchases = await _billing.GetPurchasesAsync(ItemType.InAppPurchase);

                        //check for null just incase
                        if (purchases?.Any(p => p.ProductId == IAPProductRemoveAds) ?? false)
                        {
                            IsShowAds = false;

                            await _userDialogs.AlertAsync(_localizeService.Translate("RemoveAds_WellDone"));
                        }
                        else
                        {
                            await _userDialogs.AlertAsync(_localizeService.Translate("RemoveAds_NoPurchusesFound"), _errorTitle);
                        }
                    }
                    catch (InAppBillingPurchaseException purchaseEx)
                    {
                        //Billing Exception handle this based on the type
                        var message = string.Empty;

                        switch (purchaseEx.PurchaseError)
                        {
                            case PurchaseError.UserCancelled:
                                return;
                            case PurchaseError.AppStoreUnavailable:
                                message = _localizeService.Translate("RemoveAds_StoreUnavailble");
                                break;
                            case PurchaseError.BillingUnavailable:
                                message = _localizeService.Translate("RemoveAds_BillingUnavailable");
                                break;
                            case PurchaseError.PaymentInvalid:
                                message = _localizeService.Translate("RemoveAds_InvalidPayment");
                                break;
                            case PurchaseError.PaymentNotAllowed:
                                message = _localizeService.Translate("RemoveAds_PaymentDisallowed");
                                break;
                            // A mapping the purchase command lacks, for failures specific to
                            // restoring.
                            case PurchaseError.RestoreFailed:
                                message = _localizeService.Translate("RemoveAds_RestoreFailed");
                                break;
                            default:
                                break;
                        }

                        if (string.IsNullOrWhiteSpace(message))
                        {
                            _mvxLog.TraceException(purchaseEx.Message, purchaseEx);
                            return;
                        }
                        else
                        {
                            await _userDialogs.AlertAsync(message, _errorTitle);
                        }
                    }
                    catch (Exception ex)
                    {
                        //Something else has gone wrong, log it
                        _mvxLog.TraceException(ex.Message, ex);
                    }
                    finally
                    {
                        await _billing.DisconnectAsync();

                        IsBusy = false;
                    }

                    // Like the purchase event, skipped by every early return above.
                    Analytics.TrackEvent("Remove Ads Restore");
                });
            }
        }

        public ICommand TechAdsDisablingCommand
        {
            get
            {
                return new MvxAsyncCommand(async () =>
                {
                    _techAdsDisablingClickCount++;

                    // Only the fifteenth tap opens the prompt; later taps never match because the
                    // counter keeps growing, so the prompt appears once per instance.
                    if (_techAdsDisablingClickCount == 15)
                    {
                        var result = await _userDialogs.PromptAsync("Magic code");

                        // The expected code is the month times the day of the month times 128,
                        // taken from the device's local date; on 3 March it is 3 × 3 × 128 = 1152.
                        // Wrong or cancelled input leaves ads unchanged.
                        if (result.Value == (DateTime.Now.Month * DateTime.Now.Day * 128).ToString()) //Magic!
                        {
                            IsShowAds = false;

                            Analytics.TrackEvent("Magic code");
                        }
                    }
                });
            }
        }

        public bool OnBackButtonPressed()
        {
            // Closes this screen on the hardware back button and returns true.
            Close();
            return true;
        }
    }
}
