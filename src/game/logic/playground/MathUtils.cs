/*
 * Maps any angle in degrees into (-180, 180] by removing whole turns and then shifting by at most
 * one turn.
 */
using System;

namespace Assets.game.logic.playground
{
    public static class MathUtils
    {
        public static float NormalizeAngle180(float angle)
        {
            // For example, 550 becomes 190 here and then -170 below.
            angle -= (float)Math.Truncate(angle / 360) * 360;
            if(angle > 180)
                angle -= 360;
            else if(angle <= -180)
                angle += 360;
            return angle;
        }
    }
}
