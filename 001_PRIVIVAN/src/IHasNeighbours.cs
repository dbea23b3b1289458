/*
 * Exposes neighbours as a non-generic IEnumerable, so callers must cast each element.
 */
using PRIVIVAN;
using PRIVIVAN.Model;
using System.Collections.Generic;

public interface IHasNeighbours
{
    System.Collections.IEnumerable Neighbours { get; }
}
