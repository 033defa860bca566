using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Wellalor.Graphics;  

namespace Wellalor.Game.Weapon
{
    /// <summary>
    /// Scans an area for the closest enemy.
    /// </summary>
    public class CTargetLockSystem
    {
        //The list of enemies to lock onto.
        List<CGameObject> mEnemies;
        //The enemy that we are currently locked on to
        CGameObject currentLock;

        //The distance to the current target
        float currentDistance;
        //The radians if rotation of the current target
        float currentRotation;
        //How fast we can turn towards the enemy 
        float rotationLimit;
        //The lock radius.
        float senseRadius;
        //The Game Object this System is attached to
        CGameObject attachedObj;

        /// <summary>
        /// Initial distance is set above the radius so the first enemy in range always beats it.
        /// </summary>
        public CTargetLockSystem(CGameObject tattachedObj, List<CGameObject> tEnemies, float tcurrentRotation, float trotationLimit, float tsenseRadius)
        {
            //attachedObj gets set to the object that is being attached.
            attachedObj = tattachedObj;
            //mEnemies gets set to the list of enemies to scan.
            mEnemies = tEnemies;
            //currentRotation gets set to the parameter for the Target Lock.
            currentRotation = tcurrentRotation;
            //rotationLimit gets set to the parameter for the Target Lock.
            rotationLimit = trotationLimit;
            //senseRadius gets set to the parameter for the Target Lock.
            senseRadius = tsenseRadius;

            //Initialize currentDistance to greater than the lock radius
            currentDistance = senseRadius + 1;
            //No enemy locked yet
            currentLock = null;
        }

        /// <summary>
        /// Takes the rotation from outside each frame. With no lock it searches; once locked it
        /// turns toward the target at most rotationLimit per call. The lock is never dropped here,
        /// even when the target leaves the radius.
        /// </summary>
        public void Update(float newRotation)
        {
            //After the new rotation is received, it updates it to current rotation.
            currentRotation = newRotation;   

            //No target yet, so look for the closest enemy in range.
            if (currentLock == null)
            {
                //For the individual enemy in the list
                foreach (CGameObject individual in mEnemies)
                {
                    //Distance to this enemy.
                    float distance = (float)Math.Sqrt(((individual.CenterWorld.X - attachedObj.CenterWorld.X) * (individual.CenterWorld.X - attachedObj.CenterWorld.X)) + ((individual.CenterWorld.Y - attachedObj.CenterWorld.Y) * (individual.CenterWorld.Y - attachedObj.CenterWorld.Y)));

                    //Check if the Distance is within the Radius and less than the Set Distance.
                    if (distance <= senseRadius && distance < currentDistance)
                    {
                        //Store the new current lock.
                        currentLock = individual;
                        // Keeping the best distance makes the loop end on the nearest enemy in
                        // range.
                        currentDistance = distance;
                    }
                }
            }
            else
            {
                //Get radians
                float direction = (float)Math.Atan2((attachedObj.CenterWorld.Y - currentLock.CenterWorld.Y), (attachedObj.CenterWorld.X - currentLock.CenterWorld.X));
                // Adds pi because the direction is measured from the target to this object, the
                // opposite of where it faces.
                float rotation = (float)(currentRotation + Math.PI);

                float difference;

                //Don't allow the turret to turn more than the limit
                if (Math.Abs(direction - rotation) < 2 * Math.PI - Math.Abs(direction - rotation))
                {
                    difference = direction - rotation;
                }
                else
                {
                    difference = direction - rotation;
                    difference += (difference > 0) ? -2 * (float)Math.PI : 2 * (float)Math.PI;
                }

                if (Math.Abs(difference) > rotationLimit)
                {
                    if (difference < 0)
                        difference = -rotationLimit;
                    else
                        difference = rotationLimit;
                }

                //Turn
                currentRotation += difference;

                // Keeps the rotation within -pi to pi. One correction is enough, since a step is
                // at most rotationLimit.
                if (currentRotation > Math.PI)
                    currentRotation -= 2 * (float)Math.PI;
                if (currentRotation < -Math.PI)
                    currentRotation += 2 * (float)Math.PI;
                
            }
        }

        public float getCurrentRotation()
        {
            return currentRotation;
        }
    }
}
