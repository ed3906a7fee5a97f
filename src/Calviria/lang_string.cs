using Entropy;


namespace Calviria{
class
lang_string
	{
	public string str;
	public script scid;
	
	/// <summary>
	/// Pairs a string with its script value; both fields stay public and can be changed after
	/// construction.
	/// </summary>
	public lang_string(string in_string, script in_scid){str = in_string; scid = in_scid;} //constr
	} //end of class

} //end of namespace
