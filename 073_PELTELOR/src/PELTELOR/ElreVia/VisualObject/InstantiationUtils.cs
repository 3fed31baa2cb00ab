/*
 * Keeps only the items that are concrete VisualizationClientsReference instances and returns them
 * as a new list sorted by checksum.
 */
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.VisuGenerated;
using PELTELOR.ElreVia.VisualElem;

namespace PELTELOR.ElreVia.VisualObject
{
	internal static class InstantiationUtils
    {
        public static ICollection<VisualizationClientsReference> GetSortedClientsList(ICollection<IVisualizationClientsReference> clients)
        {
            if (clients == null)
                throw new ArgumentNullException("clients");

            List<VisualizationClientsReference> clientsToSort = new List<VisualizationClientsReference>();
            VisualizationClientsReference client;
            foreach (IVisualizationClientsReference c in clients)
            {
                // Items of any other IVisualizationClientsReference implementation fail the cast
                // and are skipped. A null element is skipped the same way.
                client = c as VisualizationClientsReference;
                if (client != null)
                    clientsToSort.Add(client);
            }

            //Sort by checksum.
            clientsToSort.Sort(delegate(VisualizationClientsReference clientLeft, VisualizationClientsReference clientRight)
            {
                // Every comparison recomputes both checksums and casts each to int before
                // comparing. List.Sort is unstable, so clients with equal checksums come out in no
                // fixed order.
                return ((int)clientLeft.CalculateChecksum()).CompareTo((int)clientRight.CalculateChecksum());
            });

            return clientsToSort;
        }
    }
}
