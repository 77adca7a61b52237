// A user (user_edit.aspx, in the middle frame of the users page): saved, deleted, its groups set.
function SaveRecord() {
    WC.SaveRecord('user');
}

function DeleteRecord() {
    WC.DeleteRecord({ cmd: 'delete', table: 'user' });
}

function SaveNnUpdate() {
    WC.SaveNnUpdate();
}
