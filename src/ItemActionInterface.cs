public interface ItemActionInterface
{
    /// <summary>
    /// It takes no arguments and returns nothing, so each implementer must hold any state it needs.
    /// </summary>
    void Use();
}
