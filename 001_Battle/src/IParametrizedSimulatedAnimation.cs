/// <summary>
/// Reads a float parameter, sets it from a parent animation, and names its object.
/// </summary>
public interface IParametrizedSimulatedAnimation
{
    void SetParameter(IParametrizedSimulatedAnimation parent);
    float GetParameter();
    string GetObjectName();
}
