/// <summary>
/// Contract for objects that react when OnInteract is called.
/// </summary>
public interface IInteractable
{
    void OnInteract();
}
