/*
 * Cloning contract whose fill target and clone result are annotated non-null.
 */
using JetBrains.Annotations;

namespace Brarovo.Card.Domain.BO
{
	public interface IRecursiveCloneable<TObj>
	{
		void Fill([NotNull] TObj destination);
		[NotNull]
		TObj Clone();
	}
}
