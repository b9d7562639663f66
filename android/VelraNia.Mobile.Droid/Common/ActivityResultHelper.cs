/*
 * Wraps the AndroidX Activity Result API so callers receive .NET event handlers instead of
 * juggling request codes. Each helper pairs a contract with a callback adapter, registers both on
 * a fragment or activity, and returns the launcher. The caller later launches it with an intent or
 * with permission names. The adapter then turns the untyped Java result into an ActivityResult, a
 * bool or a name-to-granted dictionary before invoking the handler. AndroidX requires registration
 * before the owner reaches STARTED, so these helpers belong in creation code, not in click
 * handlers.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using AndroidX.Activity.Result;
using AndroidX.Activity.Result.Contract;
using AndroidX.Collection;
using AndroidX.Fragment.App;
using AndroidX.AppCompat.App;
using Java.Lang;
using AndroidX.Core.Content;

namespace VelraNia.Mobile.Droid.Common
{
    public class ActivityResultCallbackDelegate : Java.Lang.Object, IActivityResultCallback
    {
        /// <summary>
        /// Holds the one handler given to the constructor; a null handler makes every result a
        /// no-op.
        /// </summary>
        private event EventHandler<ActivityResult> _onActivityResultCalled;

        public ActivityResultCallbackDelegate(EventHandler<ActivityResult> callback)
        {
            _onActivityResultCalled = callback;
        }

        public void OnActivityResult(Java.Lang.Object result)
        {
            // A result that is not an ActivityResult reaches the handler as null.
            _onActivityResultCalled?.Invoke(this, result as ActivityResult);
        }
    }

    public class ActivityPermissionResultCallbackDelegate : Java.Lang.Object, IActivityResultCallback
    {
        private event EventHandler<bool> _onActivityResultCalled;

        public ActivityPermissionResultCallbackDelegate(EventHandler<bool> callback)
        {
            _onActivityResultCalled = callback;
        }

        public void OnActivityResult(Java.Lang.Object result)
        {
            // Any result other than a Java Boolean, including null, is reported as false.
            if (result is Java.Lang.Boolean boolean && boolean != null)
            {
                _onActivityResultCalled?.Invoke(this, boolean.BooleanValue());
                return;
            }

            _onActivityResultCalled?.Invoke(this, false);
        }
    }

    public class ActivityMultiplePermissionResultCallbackDelegate : Android.Runtime.JavaDictionary,  IActivityResultCallback
    {
        private event EventHandler<Dictionary<string, bool>> _onActivityResultCalled;

        public ActivityMultiplePermissionResultCallbackDelegate(EventHandler<Dictionary<string, bool>> callback)
        {
            _onActivityResultCalled = callback;
        }

        public void OnActivityResult(Java.Lang.Object result)
        {
            // The concrete map type of the result can vary, so it is matched against several
            // shapes. An unrecognised type yields an empty dictionary, and entries whose value
            // isn't a boolean are skipped. Example: {A: true, B: false} gives a two-entry
            // dictionary, while a value of another type would leave out that key.
            Dictionary<string, bool> javaDictionary = new Dictionary<string, bool>();

            if (result is ArrayMap arrayMap)
            {
                foreach (var key in arrayMap.KeySet()) {
                    if (key is Java.Lang.Object keyString)
                    {
                        if (arrayMap.Get(keyString) is Java.Lang.Boolean boolean)
                        {
                            javaDictionary.Add(keyString.ToString(), boolean.BooleanValue());
                        }
                    }
                }
            }
            else if (result is Android.Runtime.JavaDictionary javaDictionaryResult)
            {
                foreach (var key in javaDictionaryResult.Keys)
                {
                    // Here values are matched as a managed bool, unlike the Java Boolean checks in
                    // the other branches.
                    if (javaDictionaryResult[key] is bool boolValue)
                    {
                        javaDictionary.Add(key.ToString(), boolValue);
                    }
                }
            }
            else if (result is Java.Util.HashMap hashMapResult)
            {
                foreach (var key in hashMapResult.KeySet())
                {
                    if (key is Java.Lang.Object keyString)
                    {
                        if (hashMapResult.Get(keyString) is Java.Lang.Boolean boolean)
                        {
                            javaDictionary.Add(keyString.ToString(), boolean.BooleanValue());
                        }
                    }
                }
            }
            else if (result is Java.Util.AbstractMap abstractMapResult )
            {
                foreach (var key in abstractMapResult.KeySet())
                {
                    if (key is Java.Lang.Object keyString)
                    {
                        if (abstractMapResult.Get(keyString) is Java.Lang.Boolean boolean)
                        {
                            javaDictionary.Add(keyString.ToString(), boolean.BooleanValue());
                        }
                    }
                }
            }

            _onActivityResultCalled?.Invoke(this, javaDictionary);
        }
    }

    public static class ActivityResultHelper
    {
        // This is used exactly like StartActivityForResult that you are used to, just out of Request Code. It will, instead, provide a callback when the activity completes.
        // Messy, but better than trying to keep request codes consistent.
        
        public static ActivityResultLauncher RegisterCallback(Fragment fragment, EventHandler<ActivityResult> callbackHandler)
        {
            // Launched with an Intent; the handler then receives the ActivityResult carrying the
            // result code and data.
            var contract = new ActivityResultContracts.StartActivityForResult();

            var callback = new ActivityResultCallbackDelegate(callbackHandler);
            var launcher = fragment.RegisterForActivityResult(contract, callback);

            return launcher;
        }

        public static ActivityResultLauncher RegisterPermissionCallback(Fragment fragment, EventHandler<bool> callbackHandler)
        {
            // Launched with one permission name; the handler gets true only when the result is a
            // Java Boolean true.
            var contract = new ActivityResultContracts.RequestPermission();

            var callback = new ActivityPermissionResultCallbackDelegate(callbackHandler);
            
            var launcher = fragment.RegisterForActivityResult(contract, callback);

            return launcher;
        }

        public static ActivityResultLauncher RegisterMultiplePermissionCallback(Fragment fragment, EventHandler<Dictionary<string, bool>> callbackHandler)
        {
            // Launched with an array of permission names; the handler gets each name mapped to
            // whether it was granted.
            var contract = new ActivityResultContracts.RequestMultiplePermissions();

            var callback = new ActivityMultiplePermissionResultCallbackDelegate(callbackHandler);

            var launcher = fragment.RegisterForActivityResult(contract, callback);

            return launcher;
        }

        public static ActivityResultLauncher RegisterMultiplePermissionCallback(AppCompatActivity appCompatActivity, EventHandler<Dictionary<string, bool>> callbackHandler)
        {
            // Same as the fragment overload, but registered on an activity.
            var contract = new ActivityResultContracts.RequestMultiplePermissions();

            var callback = new ActivityMultiplePermissionResultCallbackDelegate(callbackHandler);

            var launcher = appCompatActivity.RegisterForActivityResult(contract, callback);

            return launcher;
        }

    }
}
