/*
 * A string-keyed dictionary of arbitrary object values; its constructor adds nothing beyond the
 * base.
 */
using System;
using System.Collections.Generic;

public class SDKParams : Dictionary<String, System.Object>
{
	public SDKParams()
		: base()
	{

	}
}
