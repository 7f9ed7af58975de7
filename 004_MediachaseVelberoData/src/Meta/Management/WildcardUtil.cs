using System;

namespace Mediachase.Velbero.Data.Meta.Management
{
    /// <summary>
	/// Provides wildcard pattern matching for strings.
	/// </summary>
	public static class WildcardUtil
    {
		/// <summary>
		/// Determines whether the source string matches the mask, where '*' matches any 
		/// sequence of characters and '?' matches any single character.
		/// </summary>
		/// <param name="Source">The string to test.</param>
		/// <param name="Mask">The mask containing wildcard characters.</param>
		public static bool PatternMatch( string Source, string Mask) 
		{ 
			// Equal references, including both null, match before the null checks run.
			if (Source == Mask) 
				return true; 

			if( Source == null )
				throw new ArgumentNullException("Source");
			if( Mask == null )
				throw new ArgumentNullException("Mask");

			// Each array has one extra char left as '\0', which acts as the end marker in the loop
			// below.
			char[] ss = new char[Source.Length+1]; 
			char[] mm = new char[Mask.Length+1]; 

			Source.CopyTo(0, ss, 0, Source.Length); 
			Mask.CopyTo(0, mm, 0, Mask.Length); 
			// Skiping when no mask? 
			int sI=0, cI=0; 
			// Characters before the first '*' must match one to one, with '?' matching any single
			// character.
			for(; sI < Source.Length && mm[cI] != '*'; cI++, sI++) { 
				//Are they equal? 
				if( mm[cI] != ss[sI] && mm[cI] != '?') 
					return false; 
			} 

			// Algorythm works here... 

			//for storing results 
			int iS=0, jS=0; 

			while(true) { 
				if( ss[sI] == '\0' ) { 
					//look at first positions... 
					while( mm[cI] == '*' ) cI++; 

					return (mm[cI] == '\0');
				} else if( mm[cI] == '*') { 
					// Save it 
					if( mm[++cI] == '\0' ) return true;
					// Remembers where the mask resumes after the '*' and where the source will
					// retry next.
					jS=cI; 
					iS=sI+1; 
				} else if(mm[cI] == ss[sI] || mm[cI] == '?') { 
					cI++; sI++; 
				} else { 
					// On a mismatch the last '*' takes in one more source character; for example
					// "*b" against "ab" retries from the second source character.
					cI=jS; 
					sI=iS++; 
				} 
			} 
		} 
	}
}
