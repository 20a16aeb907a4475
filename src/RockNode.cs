/// <summary>
/// A rock the player can drag; its obstacle breaks no branch while it is being dragged.
/// </summary>
public class RockNode : DragNode
{
}
