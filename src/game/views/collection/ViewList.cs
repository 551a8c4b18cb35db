using System.Collections.Generic;
using UnityEngine;

namespace Assets.game.views.collection {
    /// <summary>
    /// Lists built from a hidden template: one copy per model, made on demand and kept for reuse.
    /// </summary>
    public static class ViewList {
        public static void Fill<TView, TModel>(List<TView> views, TView template, IList<TModel> models) where TView : UIView<TModel> {
            template.gameObject.SetActive(false);
            while(views.Count < models.Count) {
                var view = Object.Instantiate(template, template.transform.parent, false);
                view.name = template.name.Replace("Template", string.Empty) + views.Count;
                views.Add(view);
            }
            for(int i = 0; i < views.Count; i++) {
                if(i < models.Count) {
                    views[i].SetModel(models[i]);
                } else {
                    views[i].ResetModel();
                }
            }
        }
    }
}
