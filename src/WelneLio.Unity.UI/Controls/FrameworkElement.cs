/*
 * Acts as a base component that routes Unity's lifecycle callbacks into overridable *Internal
 * hooks. Any exception thrown by a hook is handed to the application's unhandled-exception
 * reporter instead of escaping into Unity. The component also takes part in the composite tree: it
 * keeps its own data bag and finds its parents through the transform hierarchy.
 */
using System;
using System.Runtime.CompilerServices;
using GeneratedCommon.ApplicationModel;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;

namespace WelneLio.UI.Controls
{
    public class FrameworkElement : BindingTarget, IComposite
    {
        /// <summary>
        /// Values are local to this element; GetDataBagValue falls back to the parents when a key
        /// is missing here.
        /// </summary>
        Dictionary<string, object> IComposite.DataBag { get; } = new Dictionary<string, object>();
        /// <summary>
        /// Unity's overloaded null check makes a destroyed component compare equal to null, so a
        /// destroyed element reports no parents.
        /// </summary>
        IEnumerable<IComposite> IComposite.Parents => (this != null && gameObject != null) ? transform.GetVisualParent() : Enumerable.Empty<IComposite>();

        /// <summary>
        /// Swallows the exception after reporting it, so the lifecycle callback returns normally.
        /// </summary>
        protected void Invoke(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                GeneratedCommon.ApplicationModel.Application.Current.ReportUnhandledException(e);
            }
        }
        protected override void Awake()
        {
            base.Awake();

            Invoke(AwakeInternal);
        }
        protected virtual void AwakeInternal()
        {
        }
        /// <summary>
        /// OnDestroyInternal runs before base.OnDestroy. If the hook throws, base.OnDestroy is
        /// skipped and the exception is reported.
        /// </summary>
        protected override void OnDestroy()
        {
            try
            {
                OnDestroyInternal();
                base.OnDestroy();
            }
            catch (Exception e)
            {
                GeneratedCommon.ApplicationModel.Application.Current.ReportUnhandledException(e);
            }
        }
        protected virtual void OnDestroyInternal()
        {
        }

        protected override void Start()
        {
            base.Start();

            Invoke(StartInternal);
        }
        protected virtual void StartInternal()
        {
        }

        protected override void OnEnable()
        {
            Invoke(OnEnableInternal);
        }
        protected virtual void OnEnableInternal()
        {
        }
        protected override void OnDisable()
        {
            Invoke(OnDisableInternal);
        }
        protected virtual void OnDisableInternal()
        {
        }

        /// <summary>
        /// CallerMemberName fills in the calling method. A call from Start in MyView writes "Trace:
        /// msg in MyView.Start". Debug.WriteLine is dropped from builds without the DEBUG symbol.
        /// </summary>
        protected void Trace(string message = null, [System.Runtime.CompilerServices.CallerMemberName]string methodName = null)
        {
            System.Diagnostics.Debug.WriteLine("Trace: " + message + " in " + GetType().Name + "." + methodName);
        }
    }
}
