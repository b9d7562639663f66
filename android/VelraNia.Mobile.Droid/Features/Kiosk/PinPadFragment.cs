/*
 * Four-digit PIN entry pad. A digit button fills the first empty slot in a char array and marks
 * the matching indicator view as filled; clear empties the last filled slot. When all four slots
 * hold digits and the listener is still alive, the pad disables itself and passes the PIN string
 * to the listener. After that task finishes or fails, it resets every slot and re-enables the
 * buttons. The listener is held through a weak reference, so the pad does not keep it alive.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.OS;
using Android.Views;
using AndroidX.Fragment.App;
using Android.Widget;
using VelraNia.Mobile.Droid.Common;

namespace VelraNia.Mobile.Droid.Features.Kiosk
{
    public class PinPadFragment : AndroidX.Fragment.App.Fragment, View.IOnClickListener
    {
        /// <summary>
        /// Marks an unfilled slot in _digits. Entered values are the first character of each digit
        /// button's label, so those labels must differ from this character.
        /// </summary>
        private const char EmptyDigit = 'x';
        public const string TitleKey = "title";

        /// <summary>
        /// Implemented by the host. OnPinEnteredAsync receives the full four-character PIN, and the
        /// pad stays disabled until the returned task completes.
        /// </summary>
        public interface IOnPinEnteredListener
        {
            Task OnPinEnteredAsync(string pin);
            void OnHelpButtonPressed();
        }

        /// <summary>
        /// Indicator texts for empty and filled slots, loaded from string resources in
        /// OnViewCreated.
        /// </summary>
        private string _emptyEntry = string.Empty;
        private string _filledEntry = string.Empty;

        /// <summary>
        /// If the listener has been collected, it is skipped: a completed PIN is not delivered and
        /// help presses do nothing.
        /// </summary>
        private WeakReference<IOnPinEnteredListener> _listener;

        private Button _button1;
        private Button _button2;
        private Button _button3;
        private Button _button4;
        private Button _button5;
        private Button _button6;
        private Button _button7;
        private Button _button8;
        private Button _button9;
        private TextView _buttonHelp;
        private Button _button0;
        private TextView _buttonClear;

        /// <summary>
        /// Digits entered so far, one per slot, with EmptyDigit where nothing has been entered. It
        /// has the same length and order as _entries.
        /// </summary>
        private char[] _digits;

        private TextView[] _entries;

        public static PinPadFragment CreateInstance()
        {
            return new PinPadFragment();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.pin_fragment, container, false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            _emptyEntry = view.Resources.GetString(Resource.String.pin_entry);
            _filledEntry = view.Resources.GetString(Resource.String.pin_entry_filled);

            _digits = new[]
            {
                EmptyDigit,
                EmptyDigit,
                EmptyDigit,
                EmptyDigit
            };

            _entries = new[]
            {
                view.FindViewById<TextView>(Resource.Id.pin_pad_entry_digit1),
                view.FindViewById<TextView>(Resource.Id.pin_pad_entry_digit2),
                view.FindViewById<TextView>(Resource.Id.pin_pad_entry_digit3),
                view.FindViewById<TextView>(Resource.Id.pin_pad_entry_digit4)
            };
            _button1 = view.FindViewById<Button>(Resource.Id.pin_pad_1);
            _button2 = view.FindViewById<Button>(Resource.Id.pin_pad_2);
            _button3 = view.FindViewById<Button>(Resource.Id.pin_pad_3);
            _button4 = view.FindViewById<Button>(Resource.Id.pin_pad_4);
            _button5 = view.FindViewById<Button>(Resource.Id.pin_pad_5);
            _button6 = view.FindViewById<Button>(Resource.Id.pin_pad_6);
            _button7 = view.FindViewById<Button>(Resource.Id.pin_pad_7);
            _button8 = view.FindViewById<Button>(Resource.Id.pin_pad_8);
            _button9 = view.FindViewById<Button>(Resource.Id.pin_pad_9);
            _button0 = view.FindViewById<Button>(Resource.Id.pin_pad_0);
            _buttonHelp = view.FindViewById<TextView>(Resource.Id.pin_pad_help);
            _buttonClear = view.FindViewById<TextView>(Resource.Id.pin_pad_clear);

            _button1.SetOnClickListener(this);
            _button2.SetOnClickListener(this);
            _button3.SetOnClickListener(this);
            _button4.SetOnClickListener(this);
            _button5.SetOnClickListener(this);
            _button6.SetOnClickListener(this);
            _button7.SetOnClickListener(this);
            _button8.SetOnClickListener(this);
            _button9.SetOnClickListener(this);
            _button0.SetOnClickListener(this);
            _buttonHelp.SetOnClickListener(this);
            _buttonClear.SetOnClickListener(this);
        }

        /// <summary>
        /// Retargets the existing weak reference instead of creating a new one.
        /// </summary>
        public void SetOnPinEnteredListener(IOnPinEnteredListener listener)
        {
            if (_listener is null)
            {
                _listener = new WeakReference<IOnPinEnteredListener>(listener);
            }
            else
            {
                _listener.SetTarget(listener);
            }
        }

        void View.IOnClickListener.OnClick(View v)
        {
            switch (v.Id)
            {
                case Resource.Id.pin_pad_0:
                case Resource.Id.pin_pad_1:
                case Resource.Id.pin_pad_2:
                case Resource.Id.pin_pad_3:
                case Resource.Id.pin_pad_4:
                case Resource.Id.pin_pad_5:
                case Resource.Id.pin_pad_6:
                case Resource.Id.pin_pad_7:
                case Resource.Id.pin_pad_8:
                case Resource.Id.pin_pad_9:
                {
                    // The digit comes from the first character of the button's label; a button
                    // reading 7 enters '7'.
                    var button = v as Button;
                    if (button != null)
                    {
                        SetNumber(button.Text[0]);
                    }
                    break;
                }
                case Resource.Id.pin_pad_clear:
                {
                    Clear();
                    break;
                }
                case Resource.Id.pin_pad_help:
                {
                    if (_listener != null &&
                        _listener.TryGetTarget(out var listener))
                    {
                        listener.OnHelpButtonPressed();
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Fades the indicator in each time a slot is filled.
        /// </summary>
        private void AnimateEntry(View v)
        {
            v.FadeIn();
        }

        /// <summary>
        /// Fills the lowest-index empty slot; with 1 and 2 entered, pressing 5 gives
        /// ['1','2','5','x']. A press with all slots full changes no slot.
        /// </summary>
        private void SetNumber(char num)
        {
            for (var i = 0; i < _digits.Length; i++)
            {
                var digit = _digits[i];
                if (digit == EmptyDigit)
                {
                    _digits[i] = num;
                    _entries[i].Text = _filledEntry;

                    AnimateEntry(_entries[i]);
                    break;
                }
            }
            
            // All digits entered
            if (_digits.All(a => a != EmptyDigit) && _listener != null &&
                _listener.TryGetTarget(out var listener))
            {
                // Disabled before the hand-off so that extra taps cannot change _digits while the
                // listener runs.
                SetPinPadEnabled(false);

                // For example, ['1','2','5','9'] becomes "1259".
                var pin = new string(_digits);
                // Not awaited: SetNumber returns at once while the listener's task runs.
                CompletePinPadEntries(pin, listener);
            }
        }

        /// <summary>
        /// Sets both Enabled and Clickable on every key, including help and clear.
        /// </summary>
        private void SetPinPadEnabled(bool enabled)
        {
            _button1.Enabled = _button1.Clickable = enabled;
            _button2.Enabled = _button2.Clickable = enabled;
            _button3.Enabled = _button3.Clickable = enabled;
            _button4.Enabled = _button4.Clickable = enabled;
            _button5.Enabled = _button5.Clickable = enabled;
            _button6.Enabled = _button6.Clickable = enabled;
            _button7.Enabled = _button7.Clickable = enabled;
            _button8.Enabled = _button8.Clickable = enabled;
            _button9.Enabled = _button9.Clickable = enabled;
            _button0.Enabled = _button0.Clickable = enabled;
            _buttonHelp.Enabled = _buttonHelp.Clickable = enabled;
            _buttonClear.Enabled = _buttonClear.Clickable = enabled;
        }

        private void ResetNumbers()
        {
            for (var i = 0; i < _digits.Length; i++)
            {
                _digits[i] = EmptyDigit;
                _entries[i].Text = _emptyEntry;
            }
        }

        /// <summary>
        /// The finally block resets and re-enables the pad whether the listener succeeds or throws,
        /// so a rejected or failed PIN leaves an empty, usable pad.
        /// </summary>
        private async Task CompletePinPadEntries(string pin, IOnPinEnteredListener listener)
        {
            SetPinPadEnabled(false);

            try
            {
                await listener.OnPinEnteredAsync(pin);
            }
            finally
            {
                ResetNumbers();

                SetPinPadEnabled(true);
            }
        }

        /// <summary>
        /// Works as a backspace. It scans from the last slot and empties only the highest filled
        /// one, so ['1','2','5','x'] becomes ['1','2','x','x']. It does nothing when all slots are
        /// empty.
        /// </summary>
        private void Clear()
        {
            for (var i = _digits.Length - 1; i >= 0; i--)
            {
                var digit = _digits[i];
                if (digit != EmptyDigit)
                {
                    _digits[i] = EmptyDigit;
                    _entries[i].Text = _emptyEntry;
                    break;
                }
            }
        }
    }
}
