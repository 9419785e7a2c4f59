/*
 * DoUpdate is given a PhysicsScene2D explicitly; Disable takes no arguments.
 */
using UnityEngine;

public interface IUpdateableBySimulation
{
    void DoUpdate(PhysicsScene2D physicsScene2D);
    void Disable();
}
