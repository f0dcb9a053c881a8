/// <summary>
/// Bit flags: HasSymbol is 1 and HasMatch is 2, and HasSymbolAndMatch combines them into 3.
/// </summary>
internal enum MatchState
{
	HasSymbol = 1 << 0,
	HasMatch = 1 << 1,
	HasSymbolAndMatch = HasSymbol | HasMatch,
}
