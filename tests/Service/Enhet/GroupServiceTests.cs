/*
 * Checks that GroupService hands out the lowest free subgroup number, skipping the empty subgroup
 * -1 and the number 1 already in use, which gives 2.
 */
using System.Collections.Generic;
using Calmeria.Service.Enhet;
using Xunit;

namespace Backend.Tests.Service.Enhet
{
    public class GroupServiceTests
    {
        [Fact]
        public void NewSubgroupNumberSkipsTheEmptySubgroupAndNumbersInUse()
        {
            // Stored subgroups: the empty subgroup -1 and number 1.
            var number = new GroupService().GetNextAvailableGroupIdInSequence(new List<int> { -1, 1 });

            Assert.Equal(2, number);
        }
    }
}
