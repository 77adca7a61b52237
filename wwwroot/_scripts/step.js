// Steps page (step.aspx?catid=): the steps of a folder; one is edited in the middle frame.
$(document).ready(function () {
    xrmgrid.ListPage('get_grid_step', 'step_edit.aspx', { catid: $('#catid').val() });
});

function ShowCat() {
    location.href = 'kategorien.aspx?catid=' + $('#catid').val();
}
