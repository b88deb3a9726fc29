/*
 * Starts the test app and checks that the resolved mapper configuration contains the Face
 * application AutoMapper profile, matched by its full type name.
 */
using AutoMapper;
using AutoMapper.Internal;

namespace Zalvotia.Ics.Face.Tests;

public class ModuleTests
{
    [Fact]
    public async Task The_module_starts_with_its_mapping_profile_validated()
    {
        await using var app = await FaceTestApp.StartAsync();

        Assert.Contains(app.Get<MapperConfiguration>().Internal().Profiles, p => p.Name == typeof(FaceApplicationAutoMapperProfile).FullName);
    }
}
