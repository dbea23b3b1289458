/*
 * Generic A* search over nodes that list their own neighbours. A Path is an immutable chain of
 * steps that shares its earlier steps, so extending a path costs one allocation. PathFinder takes
 * the path with the lowest cost plus estimate from a PriorityQueue, expands its last node, and
 * stops when the destination is dequeued.
 */
using System.Collections.Generic;
using System;
using System.Collections;

namespace PRIVIVAN.Model
{
public class Path<Node> : IEnumerable<Node>
{
    public Node LastStep { get; private set; }
    public Path<Node> PreviousSteps { get; private set; }
    public int TotalCost { get; private set; }

    private Path(Node lastStep, Path<Node> previousSteps, int totalCost)
    {
        LastStep = lastStep;
        PreviousSteps = previousSteps;
        TotalCost = totalCost;
    }

    public Path(Node start) : this(start, null, 0) { }

    /// <summary>
    /// Returns a new path. This one is unchanged and can be extended in other directions.
    /// </summary>
    public Path<Node> AddStep(Node step, int stepCost)
    {
        return new Path<Node>(step, this, TotalCost + stepCost);
    }

    /// <summary>
    /// Yields steps from the last one back to the start, so callers that need forward order must
    /// reverse them.
    /// </summary>
    public IEnumerator<Node> GetEnumerator()
    {
        for (Path<Node> p = this; p != null; p = p.PreviousSteps)
            yield return p.LastStep;
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return this.GetEnumerator();
    }
}

public static class PathFinder
{
    public static Path<Node> FindPath<Node>(Node start, Node destination, Func<Node, Node, int> distance, Func<Node, int> estimate)
            where Node : IHasNeighbours
    {
        var closed = new HashSet<Node>();
        var queue = new PriorityQueue<int, Path<Node>>();
        queue.Enqueue(0, new Path<Node>(start));

        while (!queue.IsEmpty)
        {
            var path = queue.Dequeue();
            // A node can be queued several times. Only its first dequeue is expanded, and later
            // copies are skipped.
            if (closed.Contains(path.LastStep))
                continue;
            if (path.LastStep.Equals(destination))
                return path;
            closed.Add(path.LastStep);

            foreach (Node n in path.LastStep.Neighbours)
            {
                int d = distance(path.LastStep, n);
                var newPath = path.AddStep(n, d);
                queue.Enqueue(newPath.TotalCost + estimate(n), newPath);
            }
        }

        // Reached when the destination cannot be reached from start.
        return null;
    }
}
}
