namespace Cyritia.Main.Mobile.Driver.Behaviors
{
    /// <summary>
    /// The page colours selected rows itself, so this keeps the rows of the collection view out of
    /// the "Selected" visual state when the selection changes.
    /// </summary>
    public class SelectionStateCollectionViewBehavior : Behavior<CollectionView>
    {
        protected override void OnAttachedTo(CollectionView view)
        {
            base.OnAttachedTo(view);
            view.SelectionChanged += OnSelectionChanged;
        }

        protected override void OnDetachingFrom(CollectionView view)
        {
            view.SelectionChanged -= OnSelectionChanged;
            base.OnDetachingFrom(view);
        }

        private static void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            foreach (var row in ((CollectionView)sender).LogicalChildren.OfType<VisualElement>())
                VisualStateManager.GoToState(row, VisualStateManager.CommonStates.Normal);
        }
    }
}
