/*
 * Expands a map of work centers to projects into one project list entry per terminal and passes
 * the entries to the data collection service.
 */
using Calmeria.Cargo.Jobb;
using Calmeria.Service.DataCollection;
using Calmeria.Service.Jobb;
using SupportLibrary.Data;
using System.Collections.Generic;
using System.Linq;

namespace Calmeria.Service.Integration
{
    public class IntegrationServiceNortavel
    {
        /// <summary>
        /// The outer key is the work center and each inner pair gives the project number and name;
        /// terminals come from JobbService, and all of it runs in the caller's transaction.
        /// </summary>
        public void DoNortavelWorkCenterUpdate(Dictionary<string, Dictionary<string, string>> nortavelWorkCenterList, ITransactionHelper transaction)
        {
            JobbService jobbService = new JobbService();
            List<JobbTerminalCargo> jtd = jobbService.ListJobbTerminal(transaction);

            List<TerminalProjectListEntryCargo> tple = new List<TerminalProjectListEntryCargo>();

            foreach (var ws in nortavelWorkCenterList)
            {
                foreach (var p in ws.Value)
                {

                    // A work center with 2 projects and 3 matching terminals yields 6 entries; a
                    // work center with no terminals yields none.
                    foreach (var t in jtd.Where(x => x.WorkCenter == ws.Key))
                    {
                        tple.Add(new TerminalProjectListEntryCargo()
                        {
                            WorkCenter = ws.Key,
                            Terminal = t.TerminalAddress,
                            Pfield1Nr = p.Key,
                            Pfield1Name = p.Value,
                        });
                    }
                }
            }

            Service.DataCollection.DataCollectionService sv = new Service.DataCollection.DataCollectionService();
            sv.UpdateTerminalProjectLists(tple, transaction);
        }
    }
}
