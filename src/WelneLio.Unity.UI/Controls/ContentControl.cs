/*
 * Shows a single child view for whatever data the control is given. Setting data tears down the
 * previous view and its event forwarding, then builds a new view from a prefab. The prefab is
 * chosen by the data's runtime type, walking up base classes, and falls back to ContentPrefab when
 * nothing matches. The new view's click, press, hold and short-click streams are then forwarded
 * into this control's own subjects. Subclasses can adjust each new view through OnViewCreated.
 */
using WelneLio.Support.Unity;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace WelneLio.UI.Controls
{
    public class ContentControl : CommonView, IContentFactory, IEditorContentFactory
    {
        [SerializeField]
        protected GameObject _contentContainer = null;
        [SerializeField]
        protected GameObject _contentPrefab = null;
        [SerializeField]
        protected GameObject[] _contentPrefabs = null;
        public GameObject ContentPrefab => _contentPrefab;
        public GameObject[] ContentPrefabs => _contentPrefabs;

        Dictionary<string, GameObject> _prefabTable;
        /// <summary>
        /// The first prefab added becomes the default, and later ones are appended to the
        /// type-keyed list.
        /// </summary>
        void IEditorContentFactory.AddPrefab(GameObject prefab)
        {
            if (_contentPrefab == null)
                _contentPrefab = prefab;
            else
                _contentPrefabs = (_contentPrefabs ?? Array.Empty<GameObject>()).Concat(new[] { prefab }).ToArray();
        }

        /// <summary>
        /// Built on first lookup from ContentPrefabs. It stays null while no list is set, so it is
        /// rebuilt on each access until one exists.
        /// </summary>
        Dictionary<string, GameObject> PrefabTable => _prefabTable ?? (_prefabTable = this.CreatePrefabTables());

        IDisposable _viewEventWrapper;

        GameObject _view;
        public GameObject Content => _view;
        /// <summary>
        /// The forwarding is disposed before the old view is destroyed, so events from the old view
        /// stop reaching this control's subjects.
        /// </summary>
        protected override void SetData(object data)
        {
            _viewEventWrapper?.Dispose();
            _viewEventWrapper = null;
            if (_view != null)
                Destroy(_view);

            _view = CreateViewInternal(data);
            _view.Enable(data);

            var view = _view != null ? _view.GetComponent<CommonView>() : null;
            // Forwarding is set up only when the new view carries a CommonView; otherwise no
            // events are relayed.
            if (view != null)
                _viewEventWrapper = new ViewEventWrapper(view, _click.OnNext, _press.OnNext, _hold.OnNext, _shortClick.OnNext);
        }
        /// <summary>
        /// Null data gives no view. The view is placed at the container's origin with unit scale
        /// before OnViewCreated runs.
        /// </summary>
        protected virtual GameObject CreateViewInternal(object dataContext)
        {
            if (dataContext == null)
                return null;

            var prefab = FindPrefab(dataContext.GetType()) ?? ContentPrefab;

            var obj = prefab.Create(_contentContainer);
            var transform = obj.transform;
            transform.localPosition = Vector3.zero;
            transform.localScale = Vector3.one;

            OnViewCreated(obj);

            return obj;
        }
        /// <summary>
        /// Given a table entry "Base" and data of class Derived : Base, the lookup of "Derived"
        /// misses and the method recurses with Base, which hits. Value types, and classes deriving
        /// straight from object, stop after a single lookup.
        /// </summary>
        GameObject FindPrefab(Type dcType)
        {
            if (PrefabTable == null)
                return null;

            var typeName = dcType.Name;
            GameObject prefab = null;
            if (PrefabTable.TryGetValue(typeName, out prefab))
                return prefab;

            if (dcType.IsValueType)
                return null;

            var baseType = dcType.BaseType;
            if (baseType == typeof(object))
                return null;

            return FindPrefab(baseType);
        }

        protected virtual void OnViewCreated(GameObject view)
        {
        }
    }
}
