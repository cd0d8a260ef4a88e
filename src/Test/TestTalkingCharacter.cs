/*
 * Twelve mugshot values for talking characters, from MugshotPlayer at zero to MugshotVoiceOnly at
 * eleven; MugshotGuardian1 is seven.
 */
namespace ObveRio.LinkedMask.Test
{
    public enum TestTalkingCharacter
    {
        MugshotPlayer,
        MugshotFire,
        MugshotElectric,
        MugshotGround,
        MugshotWind,
        MugshotIce,
        MugshotBotanic,
        MugshotGuardian1,
        MugshotGuardian2,
        MugshotPeoplesChamp,
        MugshotPrimals,
        MugshotVoiceOnly
    }
}
