namespace ObveRio.LinkedMask {
    /// <summary>
    /// Component for Hittable that allows the character to be Jumped on
    /// </summary>
    public interface IJumpable {
        /// <param name="character">The player who hit me</param>
        /// <param name="isHittingOthers">Am I hitting something</param>
        /// <param name="isSpinning">Am I spinning</param>
        /// <returns></returns>
        bool JumpedFromTop(IHittable character, bool isHittingOthers, bool isSpinning);
        /// <param name="character">The player who hit me</param>
        /// <param name="isHittingOthers">Am I hitting something</param>
        /// <param name="isSpinning">Am I spinning</param>
        /// <param name="isJumping">Am I jumping</param>
        /// <param name="isFalling">Am I falling</param>
        /// <returns></returns>
        bool JumpedFromSides(IHittable character, bool isHittingOthers, bool isSpinning, bool isJumping, bool isFalling);
        /// <param name="character">The player who hit me</param>
        /// <param name="isHittingOthers">Am I hitting something</param>
        /// <param name="isSpinning">Am I spinning</param>
        /// <returns></returns>
        bool JumpedFromBelow(IHittable character, bool isHittingOthers, bool isSpinning);
    }
}
