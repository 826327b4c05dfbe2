/*
 * Two accessor-style methods: one returns a CreatorBaseExpression, the other an int.
 */
using AirExplorer.Expressions;

namespace Renci.Writers
{
    interface SerializerCandidate
    {
        [System.Runtime.CompilerServices.SpecialName]
        CreatorBaseExpression GetBatchReponse();

        [System.Runtime.CompilerServices.SpecialName]
        int CancelBatchReponse();
    }
}
