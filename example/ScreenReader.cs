using System.Collections.Generic;
using System.Linq;
using System.Text;
using Assets.game.scenes;
using Assets.game.views;
using Assets.game.views.tutorialMask;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Reads the headless screen: the active views, topmost first (the UI root's children from the
/// last back, then the other roots), their active texts and buttons.
/// </summary>
public static class ScreenReader {
    public static IEnumerable<GameObject> Views() {
        var roots = Headless.roots.Select(go => go.transform).OrderBy(t => t == UIViews.root ? 0 : 1);
        return roots.SelectMany(r => Enumerable.Range(0, r.childCount).Reverse().Select(i => r.GetChild(i).gameObject).Prepend(r.gameObject))
            .Where(go => go.activeInHierarchy && go.GetComponent<IView>() != null);
    }

    public static string Screen() {
        var text = new StringBuilder();
        foreach(var view in Views()) {
            text.AppendLine("[" + view.GetComponent<IView>().GetType().Name + "]");
            foreach(var t in view.GetComponentsInChildren<TMP_Text>(false).Where(t => !string.IsNullOrEmpty(t.text))) {
                text.AppendLine("  " + t.gameObject.name + ": " + t.text);
            }
            var buttons = view.GetComponentsInChildren<Button>(false).Select(b => b.interactable ? b.gameObject.name : b.gameObject.name + "(off)");
            if(buttons.Any()) text.AppendLine("  buttons: " + string.Join(" ", buttons));
        }
        return text.ToString();
    }

    /// <summary>
    /// Clicks the first active, interactable button of that name; false when there is none. As a
    /// popup does, the topmost UI view with buttons covers the UI views under it; the top bar stays.
    /// A shown tutorial mask covers everything but its target button.
    /// </summary>
    public static bool Click(string name) {
        var views = Views().ToList();
        var top = views.FirstOrDefault(v => v.transform.parent == UIViews.root && v.GetComponentInChildren<Button>(false) != null);
        var mask = views.SelectMany(v => v.GetComponentsInChildren<TutorialMaskView>(false)).FirstOrDefault();
        var button = views.Where(v => v == top || v.transform.parent != UIViews.root).SelectMany(v => v.GetComponentsInChildren<Button>(false)).FirstOrDefault(b => b.gameObject.name == name && b.interactable);
        if(button == null || mask != null && button != mask.target) return false;
        button.onClick.Invoke();
        return true;
    }
}
