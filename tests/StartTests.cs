using UnityEngine;
using Xunit;

// J1's data: CMSProxy wakes on the shipped Resources/CMS files and serves config and strings.
public class CMSProxyTests
{
    [Fact]
    public void AwakeLoadsConfigLevelsAndStrings()
    {
        Engine.Reset();
        CMSProxy proxy = new GameObject("CMS").AddComponent<CMSProxy>();

        ConfigVO config = proxy.GetConfigVO();
        Assert.Equal(4, config.defaultWheelCap);
        Assert.Equal(0.2f, config.sizeOfRecordedMovement);
        Assert.Equal(Difficulty.Hard, proxy.GetLevels()[2].difficulty);
        Assert.Equal("Draw a body around the engine.", proxy.GetLocalisedString(CMSConstants.ContentKey.tooltip_drawing_prompt));
        Assert.Equal("! MISSING !", proxy.GetLocalisedString("no_such_key"));
    }
}
