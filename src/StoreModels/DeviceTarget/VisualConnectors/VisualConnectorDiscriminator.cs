/*
 * Declares one enum listing the kinds of visual connector.
 */
namespace ProjectTree.DAL.StoreModels.DeviceTarget.VisualConnectors;

enum VisualConnectorDiscriminator {
    Default, POUs, TaskManager, Device, Communications
}
