// The values of Module.Kind: a quad gives 1 or 3 and their turned forms 2 and 4, a sphere corner is 5.
public enum ModuleKind
{
	l1 = 1,
	l2 = 2,
	trs = 3,
	arch = 4,
	central = 5,
	// The leaning trs body is the prism-shaped one (see Body's lens LOD special case).
	InkPrism = trs,
}
