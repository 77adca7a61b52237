// A group (group_edit.aspx, in the middle frame of the groups page): saved, deleted, its rights
// set.
function SaveRecord() {
    WC.SaveRecord('group');
}

function DeleteRecord() {
    WC.DeleteRecord({ cmd: 'delete', table: 'group' });
}

function SaveNnUpdate() {
    WC.SaveNnUpdate();
}
