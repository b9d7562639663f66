/*
 * Runs the add/edit screen for a quote line item. It sets the title and remove button according to
 * whether the item is new, checks the item and description lengths, and keeps quantity, rate and
 * total consistent as the user types. A change to any of the three numeric fields goes through
 * DoOnTotalFieldChange. That method picks the field to compute from whichever other field already
 * has a value, validates the typed number, and writes the multiplied or divided result into the
 * third field. During that write the other two fields' handlers are detached and then reattached,
 * and every path ends by setting the Save button's visibility. Save and remove pop the view, and
 * cancel pops it unless the user chooses to keep editing.
 */
using System;
using System.Text.RegularExpressions;
using VelraNia.Locale;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Drivers;
using VelraNia.Mobile.Extensions;

namespace VelraNia.Mobile.UI.Quotes.LineItem
{
    public class QuoteLineItemAddEditViewDriver : ViewDriver<IQuoteLineItemAddEditView>
    {
        /// <summary>
        /// These subscriptions are made in OnViewReady and disposed in OnViewCompleted. The
        /// quantity, rate and total ones are also swapped out while a calculation writes its
        /// result.
        /// </summary>
        private IDisposable _cancelTapped;
        private IDisposable _saveTapped;
        private IDisposable _removeTapped;
        private IDisposable _itemChanged;
        private IDisposable _descriptionChanged;
        private IDisposable _quantityChanged;
        private IDisposable _rateChanged;
        private IDisposable _totalChanged;

        /// <summary>
        /// Item and description texts longer than these limits hide Save and show a message.
        /// </summary>
        private const int MaxItemLength = 210;
        private const int MaxDescriptionLength = 2000;
        
        /// <summary>
        /// Accepts digits with at most one decimal point and up to two digits after it: "12.5" and
        /// ".75" match, "1.234" does not. The 10 second timeout caps how long one match may run.
        /// </summary>
        private const string TwoDecimalPlacesRegex = "^\\d*(\\.)?(\\d{0,2})?$";
        private readonly Regex _twoDecimalPlaceReg = new Regex(TwoDecimalPlacesRegex, RegexOptions.None, TimeSpan.FromSeconds(10));
        
        /// <summary>
        /// Each numeric field accepts 0.01 to 9227465 inclusive. The computed result is checked
        /// against the quantity bounds, which hold the same values as the rate and total bounds.
        /// </summary>
        private const decimal MinQuantity = 0.01m;
        
        private const decimal MaxQuantity = 9227465m;

        private const decimal MinRate = 0.01m;

        private const decimal MaxRate = 9227465m;

        private const decimal MinTotal = 0.01m;

        private const decimal MaxTotal = 9227465m;

        /// <summary>
        /// Byte tags for the three numeric fields. None means no companion field has a value, and
        /// in that case no calculation is selected.
        /// </summary>
        private static class FormFields
        {
            public const byte None = 0;
            public const byte Quantity = 1;
            public const byte Rate = 2;
            public const byte Total = 3;
        }

        private readonly QuoteLineItemAddEditViewParam _quoteLineItemAddEditViewParam;

        public QuoteLineItemAddEditViewDriver(IQuoteLineItemAddEditView view, QuoteLineItemAddEditViewParam quoteLineItemDetailsViewParam)
        {
            _quoteLineItemAddEditViewParam = quoteLineItemDetailsViewParam;
            SetView(view);
        }
        
        protected override void OnViewReady(IQuoteLineItemAddEditView view)
        {
            base.OnViewReady(view);

            // Each subscription is disposed before it is replaced, so a repeated OnViewReady does
            // not leave duplicate handlers.
            _cancelTapped?.Dispose();
            _cancelTapped = view.OnCancelTapped.Subscribe(CancelTapped);
            
            _saveTapped?.Dispose();
            _saveTapped = view.OnSaveTapped.Subscribe(SaveTapped);
            
            _removeTapped?.Dispose();
            _removeTapped = view.OnRemoveTapped.Subscribe(RemoveTapped);

            _itemChanged?.Dispose();
            _itemChanged = view.OnItemChanged.Subscribe(x => DoOnStringTextValidation(x, MaxItemLength, string.Format(LocalizedStrings.LengthShouldBeLessThanIntCharacters, MaxItemLength)));
            
            _descriptionChanged?.Dispose();
            _descriptionChanged = view.OnDescriptionChanged.Subscribe(x => DoOnStringTextValidation(x, MaxDescriptionLength, string.Format(LocalizedStrings.LengthShouldBeLessThanIntCharacters, MaxDescriptionLength)));

            _quantityChanged?.Dispose();
            _quantityChanged = view.OnQuantityChanged.Subscribe(QuantityTextSubscription);

            _rateChanged?.Dispose();
            _rateChanged = view.OnRateChanged.Subscribe(RateTextSubscription);

            _totalChanged?.Dispose();
            _totalChanged = view.OnTotalChanged.Subscribe(TotalTextSubscription);

            
            // BrandNew selects the add title and hides the remove button; existing items get the
            // edit title and a visible remove button.
            if (_quoteLineItemAddEditViewParam.BrandNew)
            {
                view?.SetTitle(LocalizedStrings.AddLineItem);
                view?.ShowRemoveLineItemButton(false);
            }
            else
            {
                view?.SetTitle(LocalizedStrings.EditLineItem);
                view?.ShowRemoveLineItemButton(true);
            }

            view?.SetQuoteLineItem(_quoteLineItemAddEditViewParam.QuoteLineItem);
        }

        private void RemoveTapped(QuoteLineItem obj)
        {
            // Only pops the view; the passed line item is not used in this method.
            View?.PopView();
        }

        protected override void OnViewCompleted()
        {
            base.OnViewCompleted();
            
            _cancelTapped?.Dispose();
            _cancelTapped = null;
            
            _saveTapped?.Dispose();
            _saveTapped = null;
            
            _removeTapped?.Dispose();
            _removeTapped = null;
            
            _itemChanged?.Dispose();
            _itemChanged = null;
            
            _descriptionChanged?.Dispose();
            _descriptionChanged = null;
            
            _quantityChanged?.Dispose();
            _quantityChanged = null;
            
            _rateChanged?.Dispose();
            _rateChanged = null;
            
            _totalChanged?.Dispose();
            _totalChanged = null;
        }

        private void SaveTapped(QuoteLineItem quoteLineItem)
        {
            View?.PopView();
        }

        private void CancelTapped(bool changesPending)
        {
            if (changesPending)
            {
                // With pending changes the user is asked first, and only a false value from the
                // alert callback pops the view. Without pending changes the view pops at once.
                View.ShowDiscardChangesAlert(LocalizedStrings.DiscardChanges, LocalizedStrings.AreYourSureYouWantToDiscardYourChanges, LocalizedStrings.Discard, LocalizedStrings.KeepEditing, delegate(bool keepEditing)
                {
                    if (keepEditing == false)
                    {
                        View?.PopView();
                    }
                });
            }
            else
            {
                View?.PopView();    
            }
        }

        public void QuantityTextSubscription(string text)
        {
            // Quantity edits use the quantity range and error text. While the result is written,
            // the rate and total handlers are detached and then reattached. On invalid input,
            // every field except quantity is disabled.
            DoOnTotalFieldChange(
                FormFields.Quantity,
                text,
                LocalizedStrings.QuoteLineItemQuantityError,
                MinQuantity,
                MaxQuantity,
                disposeOtherObservables: delegate
                {
                    _rateChanged?.Dispose();
                    _totalChanged?.Dispose();
                },
                subscribeToOtherObservables: delegate
                {
                    _rateChanged = View?.OnRateChanged.Subscribe(RateTextSubscription);
                    _totalChanged = View?.OnTotalChanged.Subscribe(TotalTextSubscription);
                },
                disableOtherFieldsExceptTheOneWithFocus: delegate
                {
                    View?.DisableItemField();
                    View?.DisableDescriptionField();
                    View?.DisableRateField();
                    View?.DisableTotalField();
                }
            );
        }

        public void RateTextSubscription(string text)
        {
            // Rate edits mirror quantity edits: quantity and total handlers are detached during
            // the write, and every field except rate is disabled on invalid input.
            DoOnTotalFieldChange(
                FormFields.Rate,
                text,
                LocalizedStrings.QuoteLineItemRateError,
                MinRate,
                MaxRate,
                disposeOtherObservables: delegate
                {
                    _quantityChanged?.Dispose();
                    _totalChanged?.Dispose();
                },
                subscribeToOtherObservables: delegate
                {
                    _quantityChanged = View?.OnQuantityChanged.Subscribe(QuantityTextSubscription);
                    _totalChanged = View?.OnTotalChanged.Subscribe(TotalTextSubscription);
                },
                disableOtherFieldsExceptTheOneWithFocus: delegate
                {
                    View?.DisableItemField();
                    View?.DisableDescriptionField();
                    View?.DisableQuantityField();
                    View?.DisableTotalField();
                }
            );
        }

        private void TotalTextSubscription(string text)
        {
            // Total edits divide instead of multiply. Rate and quantity handlers are detached
            // during the write, and every field except total is disabled on invalid input.
            DoOnTotalFieldChange(
                FormFields.Total,
                text,
                LocalizedStrings.QuoteLineItemTotalError,
                MinTotal,
                MaxTotal,
                disposeOtherObservables: delegate
                {
                    _rateChanged?.Dispose();
                    _quantityChanged?.Dispose();
                },
                subscribeToOtherObservables: delegate
                {
                    _rateChanged = View?.OnRateChanged.Subscribe(RateTextSubscription);
                    _quantityChanged = View?.OnQuantityChanged.Subscribe(QuantityTextSubscription);
                },
                disableOtherFieldsExceptTheOneWithFocus: delegate
                {
                    View?.DisableItemField();
                    View?.DisableDescriptionField();
                    View?.DisableQuantityField();
                    View?.DisableRateField();
                }
            );
        }

        /// <summary>
        /// Derives the third numeric field from the typed one and one companion. Typing quantity 3
        /// with rate 2.50 present gives 3 × 2.50 = 7.50 in total. Typing total 10 with quantity 4
        /// gives 10 / 4 = 2.5 in rate. Typing quantity 4 with only total 10 present gives 10 / 4 =
        /// 2.5 in rate.
        /// </summary>
        private void DoOnTotalFieldChange(byte firstField, string firstFieldText, string operatorError, decimal minRate, decimal maxRate, Action disposeOtherObservables, Action subscribeToOtherObservables, Action disableOtherFieldsExceptTheOneWithFocus)
        {
            var hasValue = false;
            
            // All three current values are read from the view. The typed field's value is parsed
            // again from firstFieldText below.
            var quantityText = View?.GetQuantityText().ToNullableDecimal();
            var rateText = View?.GetRateText().ToNullableDecimal();
            var totalText = View?.GetTotalText().ToNullableDecimal();
            
            // We want to skip the value that we have to calculate since it'll get overridden by our calculation.
            byte firstFieldOperator = FormFields.None;
            // firstFieldOperator names the field that receives the result, and secondFieldOperator
            // names the existing operand. The first companion checked wins: typing a quantity
            // while both rate and total are filled computes a new total from the rate.
            byte secondFieldOperator = FormFields.None;
            if (firstField == FormFields.Quantity)
            {
                if (rateText.HasValue)
                {
                    firstFieldOperator = FormFields.Total;
                    secondFieldOperator = FormFields.Rate;
                }
                else if (totalText.HasValue)
                {
                    firstFieldOperator = FormFields.Rate;
                    secondFieldOperator = FormFields.Total;    
                }
            }
            else if (firstField == FormFields.Rate)
            {
                if (quantityText.HasValue)
                {
                    firstFieldOperator = FormFields.Total;
                    secondFieldOperator = FormFields.Quantity;
                }
                else if (totalText.HasValue)
                {
                    firstFieldOperator = FormFields.Quantity;
                    secondFieldOperator = FormFields.Total;
                }
            }
            else if (firstField == FormFields.Total)
            {
                if (quantityText.HasValue)
                {
                    firstFieldOperator = FormFields.Rate;
                    secondFieldOperator = FormFields.Quantity;
                }
                else if(rateText.HasValue)
                {
                    firstFieldOperator = FormFields.Quantity;
                    secondFieldOperator = FormFields.Rate;
                }
            }
            
            // The calculation runs only when both the typed value and its companion parse.
            // Otherwise, Save visibility depends only on whether any field has a value.
            var firstFieldValue = firstFieldText.ToNullableDecimal();
            var secondFieldValue = secondFieldOperator == FormFields.Quantity
                ? quantityText
                : secondFieldOperator == FormFields.Rate
                    ? rateText
                    : secondFieldOperator == FormFields.Total
                        ? totalText
                        : null;

            if (firstFieldValue.HasValue && secondFieldValue.HasValue)
            {
                // If the input is out of range or has more than two decimals, the error is shown
                // and the other fields are disabled. This branch does not re-enable them;
                // EnableAllFields runs only on the valid path.
                if (firstFieldValue.Value < minRate || firstFieldValue.Value > maxRate || !_twoDecimalPlaceReg.IsMatch(firstFieldText))
                {
                    View?.ShowMessage(operatorError);
                    disableOtherFieldsExceptTheOneWithFocus();
                }
                else
                {
                    // The other two handlers are detached before the result is written, so a
                    // change event from the written field cannot start another calculation. They
                    // are reattached after EnableAllFields.
                    disposeOtherObservables();

                    // Evaluate division by zero
                    if (firstField == FormFields.Total && secondFieldValue == 0)
                    {
                        // The zero guard applies only when total was typed. In the other cases the
                        // divisor is the typed value, which has already passed the 0.01 minimum.
                        View?.ShowMessage(LocalizedStrings.QuoteLineItemQuantityCannotBeZeroError);                        
                    }
                    else
                    {
                        // The result is rounded to two places. The division is companion over
                        // typed value only when the companion is the total; for example, quantity
                        // 4 with total 10 gives rate 2.5.
                        var result = decimal.Round(firstField == FormFields.Total 
                            ? decimal.Divide(firstFieldValue.Value, secondFieldValue.Value) 
                            : secondFieldOperator == FormFields.Total 
                                ? decimal.Divide(secondFieldValue.Value, firstFieldValue.Value) 
                                : decimal.Multiply(firstFieldValue.Value, secondFieldValue.Value), 2);
                        // The rounded result must also fall within range. For example, quantity
                        // 0.01 times rate 0.01 gives 0.0001, which rounds to 0.00, so the
                        // total-error message appears instead of a result.
                        if (result >= MinQuantity && result <= MaxQuantity)
                        {
                            var resultText = result.ToString();
                            hasValue = true;

                            if (firstFieldOperator == FormFields.Quantity)
                            {
                                View?.ShowQuantityResult(resultText);
                            }
                            else if (firstFieldOperator == FormFields.Rate)
                            {
                                View?.ShowRateResult(resultText);
                            }
                            else if (firstFieldOperator == FormFields.Total)
                            {
                                View?.ShowTotalResult(resultText);
                            }                            
                        }
                        else
                        {
                            View?.ShowMessage(LocalizedStrings.QuoteLineItemTotalErrorMessage);    
                        }    
                    }
                    
                    // Fields are re-enabled and handlers reattached whether or not a result was
                    // written.
                    View?.EnableAllFields();
                    subscribeToOtherObservables();
                }
            }
            else if (View.AtLeastOneFieldHasValue())
            {
                // When the companion value is missing, Save shows if the view reports that any
                // field is filled.
                hasValue = true;
            }

            // Save is visible after an in-range result or, when no companion exists, if any field
            // has a value. Invalid input and failed results hide it.
            View?.ShowSaveButton(hasValue);
        }

        /// <summary>
        /// Empty text leaves Save visibility to whether any field has a value. Over-length text
        /// hides Save and shows the message, and any other text shows Save.
        /// </summary>
        private void DoOnStringTextValidation(string x, int maxTextLength, string errorMessage)
        {
            if (string.IsNullOrEmpty(x))
            {
                if (View.AtLeastOneFieldHasValue())
                {
                    View?.ShowSaveButton(true);
                }
                else
                {
                    View?.ShowSaveButton(false);
                }
            }
            else if (x.Length > maxTextLength)
            {
                View?.ShowSaveButton(false);
                View?.ShowMessage(errorMessage);
            }
            else
            {
                View?.ShowSaveButton(true);
            }
        }
    }
}
