/// <summary>
/// Generic contract for setting and reading an owner of type TOwner.
/// </summary>
public interface IHasOwner<TOwner>
{
    void SetOwner( TOwner newOwner );
    TOwner GetOwner();
}
