/// <summary>
/// Two plain enumerations, ModifierType and IngradientType, that only name value sets.
/// </summary>
public enum ModifierType
{
	Flames,
	Ice,
}

public enum IngradientType 
{
	Liquid,
	Sapling,
	Tissue,
}
