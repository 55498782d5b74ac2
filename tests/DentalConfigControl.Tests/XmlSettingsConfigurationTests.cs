/*
 * Checks that XmlSettingsConfiguration refuses a blank or null file name, an empty root name and a
 * null name set, naming the parameter each time, yet keeps an empty set.
 */
namespace DentalConfigControl.Tests;

using System;
using System.Collections.Generic;
using Xunit;

public class XmlSettingsConfigurationTests
{
    [Fact]
    public void RefusesBlankNamesAndANullNameSetButTakesAnEmptySet()
    {
        var names = new HashSet<string>();

        Assert.Equal("settingFileFullName", Assert.Throws<ArgumentException>(() => new XmlSettingsConfiguration(" ", "Root", names)).ParamName);
        // xUnit's Assert.Throws wants the exact type, so a null file name must raise a plain
        // ArgumentException, unlike the null set below.
        Assert.Equal("settingFileFullName", Assert.Throws<ArgumentException>(() => new XmlSettingsConfiguration(null, "Root", names)).ParamName);
        Assert.Equal("xmlRootName", Assert.Throws<ArgumentException>(() => new XmlSettingsConfiguration("user.config", "", names)).ParamName);
        Assert.Equal("applicationSettingsName", Assert.Throws<ArgumentNullException>(() => new XmlSettingsConfiguration("user.config", "Root", null)).ParamName);

        var configuration = new XmlSettingsConfiguration("user.config", "Root", names);
        // Assert.Same proves the very set passed in is kept, not a copy.
        Assert.Same(names, configuration.ApplicationSettingsName);
        Assert.Equal("Root", configuration.XmlRootName);
    }
}
