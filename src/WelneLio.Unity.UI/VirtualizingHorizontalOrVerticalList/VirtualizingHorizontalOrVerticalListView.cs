/*
 * Abstract base for virtualizing lists laid out along one axis. It holds the serialized default
 * item size, margin and ScrollRect reference, and gives subclasses a cached LayoutElement and a
 * check on whether updates may run.
 */
#nullable disable
using UnityEngine;
using UnityEngine.UI;

namespace WelneLio.UI.Controls {
    /// <summary>
    /// 遅延読み込みリストビュー
    /// VerticalLayoutGroupに子オブジェクトを格納して、表示される項目のオブジェクトのみを生成する
    /// HorizontalLayoutGroupにも対応
    /// 普通のリストは、全てのアイテムのオブジェクトを保持する
    /// 表示される分のアイテムしか保持しないことで、動作が高速。
    /// 可視範囲を算出したり、スクロールしたりが高速にできる。
    /// スクロールで表示の位置が調整できない場合は、普通のノーマルスクロールを利用する
    /// 
    /// 縦スクロールの実装を元に作ってるので、横スクロールに変更する時は、縦横逆に読み替える
    /// </summary>
    public abstract class VirtualizingHorizontalOrVerticalListView : LayoutSelector {
        private LayoutElement _layoutElement = null;

        [SerializeField]
        protected float _defaultContentSize = 100;

        [SerializeField]
        protected float _margin = 0;

        [SerializeField]
        protected ScrollRect _scrollRect = null;

        /// <summary>
        /// Prefers a LayoutElement on this object; otherwise it adds one to the items container's
        /// GameObject. The result is cached.
        /// </summary>
        public LayoutElement LayoutElement {
            get {
                if (this._layoutElement == null)
                    this._layoutElement = this.GetComponent<LayoutElement>();
                if (this._layoutElement == null)
                    this._layoutElement = this.ItemsContainerTransform.gameObject.AddComponent<LayoutElement>();
                return this._layoutElement;
            }
        }

        /// <summary>
        /// False once the component is destroyed (Unity's overloaded null check) or its GameObject
        /// is inactive in the hierarchy. Subclasses may add further conditions.
        /// </summary>
        protected virtual bool CanUpdate {
            get {
                return this != null &&
                       this.gameObject.activeInHierarchy;
            }
        }

        /// <summary>
        /// ScrollRect スクロールバーの位置を取得するために公開
        /// </summary>
        public Vector2 ScrollRectNormalized => this.ScrollRect.normalizedPosition;

        /// <summary>
        /// DefaultContentSize アイテムのデフォルトサイズを取得するために公開
        /// </summary>
        public float DefaultContentSize => this._defaultContentSize;
    }
}
