/*
 * Keeps a capped list of items with the newest last, and renders it newest-first as clickable
 * entries under a title. Clicking an entry hands that item back through the selection callback.
 * Add drops any entry equal or similar to the new item before appending it, so each item appears
 * once and moves to the front of the display when re-added.
 */
namespace MainApp.Webshop;

using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using ACL.UI.React;
using DOM = ACL.MUI.DOM;
using ACL.MUI;
using ACL.Sys;
using Controller.Backend.Orchestrator;
using BC.OrderItems;
public class HistoryComponent<T>
{
    readonly Action<T> SelectCurrentItem;
    readonly InternationalString Title;
    readonly Func<T, T, bool>? SimilarItemComparison;
    readonly int NumberOfSavedItems;

    readonly List<T> Clipboard;
    readonly Func<T, VNode> RenderItem;
    public HistoryComponent(Func<T, VNode> renderItem, 
                            Action<T> selectCurrentItem, InternationalString title, 
                            Func<T, T, bool>? similarItemComparison = null, int numberOfSavedItems = 21) 
    {

        SelectCurrentItem = selectCurrentItem;
        Title = title;
        SimilarItemComparison = similarItemComparison;
        NumberOfSavedItems = numberOfSavedItems;

        Clipboard = [];
        RenderItem = renderItem;
    }
    public VNode? Render()
    {
        // An empty history renders nothing at all, not even the title.
        if (!Clipboard.Any())
            return null;
        
        return DOM.Col([
            DOM.Text(Title, OrderStyles.ClipboardTitle),
            DOM.Row(BasicStyles.FlexWrap, DOM.Fragment(RenderItems()))
        ]);
    }
    public void Add(T? item)
    {
        if (item is null)
            return;
        
        Clipboard.Remove(item);
        // With no comparison given this falls back to object.Equals, so similarity is just
        // equality.
        Clipboard.RemoveAll(a => SimilarItemComparison?.Invoke(item, a) ?? object.Equals(item, a));
        Clipboard.Add(item);

        // Only one item is added per call, so dropping index 0 once is enough. With the default
        // cap of 21, adding a 22nd distinct item removes the oldest.
        if (Clipboard.Count > NumberOfSavedItems)
            Clipboard.RemoveAt(0);
    }
    VNode RenderItemWithOnClick(T item) => RenderItem(item).WithOnClick(() => SelectCurrentItem(item));
    IEnumerable<VNode> RenderItems()
    {
        // Walks backwards so the most recently added item is rendered first.
        for (int i = Clipboard.Count - 1 ; i >= 0 ; i--)
            yield return RenderItemWithOnClick(Clipboard.ElementAt(i));
    }
}
